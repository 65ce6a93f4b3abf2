/*
 * Picks the slideshow item template that matches the active cutter's spec ID, and offers two ways
 * on: the nudge-arrows screen or straight to the action preview. The template is chosen once, in
 * the constructor, from a new SendSlideshowResorces lookup. It therefore reflects the cutter that
 * was active when this view model was built. ItemTemplate is an observable property, so the view's
 * binding picks up the chosen template.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Views.Controls;

namespace DraveBex.ViewModels.Send
{
    partial class TestSettingsViewModel : ConnectedViewModel
    {
        [ObservableProperty]
        Object itemTemplate;

        public TestSettingsViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager) : base(cutJobManager, btManager)
        {
            string spec = cutJobManager.ActiveCutJob.GetCutter.CutterSpecID;
            SendSlideshowResorces resources = new SendSlideshowResorces();

            // All IDs from "cutter-cameo3" through "cutter-cameo5plus" share the
            // "slideTemplateCameo" key. "cutter-curio2" and "cutter-cameoProMk2" each have their
            // own key, and any other spec ID falls back to "slideTemplate".
            switch (spec)
            {
                case "cutter-curio2":
                    resources.TryGetValue("slideTemplateCurio2", out object curio2);
                    ItemTemplate = curio2;
                    break;
                case "cutter-cameo3":
                    resources.TryGetValue("slideTemplateCameo", out object cameo3);
                    ItemTemplate = cameo3;
                    break;
                case "cutter-cameo4":
                    resources.TryGetValue("slideTemplateCameo", out object cameo4);
                    ItemTemplate = cameo4;
                    break;
                case "cutter-cameo4plus":
                    resources.TryGetValue("slideTemplateCameo", out object cameo4plus);
                    ItemTemplate = cameo4plus;
                    break;
                case "cutter-cameo4pro":
                    resources.TryGetValue("slideTemplateCameo", out object cameo4pro);
                    ItemTemplate = cameo4pro;
                    break;
                case "cutter-cameo5":
                case "cutter-cameo5plus":
                    resources.TryGetValue("slideTemplateCameo", out object cameo5);
                    ItemTemplate = cameo5;
                    break;
                case "cutter-cameoProMk2":
                    resources.TryGetValue("slideTemplateCameoProMk2", out object cameopro);
                    ItemTemplate = cameopro;
                    break;
                default:
                    resources.TryGetValue("slideTemplate", out object markByDefault);
                    ItemTemplate = markByDefault;
                    break;
            }
        }

        /// <summary>
        /// Adds nothing to the base initialization and passes the parameter straight through.
        /// </summary>
        public override Task InitializeAsync(object parameter)
        {
            return base.InitializeAsync(parameter);
        }

        /// <summary>
        /// Continue leads to the arrows screen, and from there to the test cut.
        /// </summary>
        [RelayCommand]
        Task Continue()
        {
            return NavigationService.NavigateToAsync<TestSettingsArrowsViewModel>();
        }

        /// <summary>
        /// Skip goes directly to the action preview, bypassing both the arrows screen and the test
        /// cut.
        /// </summary>
        [RelayCommand]
        Task Skip()
        {
            return NavigationService.NavigateToAsync<ActionPreViewModel>();
        }
    }
}
