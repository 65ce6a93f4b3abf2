/*
 * Offers a fixed list of six cutter models to choose from and leaves the page by a path picked
 * through the navigation parameter. InitializeAsync stores that parameter as a string. Continue
 * tries automatic login when it equals LoginViewModel and goes back otherwise. Picking a different
 * cutter updates the active job and settings and clears the saved mat and media sizes, then
 * applies the cutter's default mat. Unlike the popup chooser, no cutterChanged message is sent.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using DraveBex.Models;
using DraveBex.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Settings;

namespace DraveBex.ViewModels.Intro
{
    partial class ChooseViewModel : ViewModelBase
    {

        private readonly ICutJobManager cutJobManager;
        private readonly ISettings settings;

        public ObservableCollection<CutterSpec> ChooseCuttersList { get; } = new ObservableCollection<CutterSpec>();

        /// <summary>
        /// OnRememberMachineTypeChanged runs only when SetProperty reports an actual change.
        /// </summary>
        private bool rememberMachineType;
        public bool RememberMachineType
        {
            get => rememberMachineType;
            set
            {
                if (SetProperty(ref rememberMachineType, value))
                {
                    OnRememberMachineTypeChanged(value);
                }
            }
        }

        /// <summary>
        /// Stays empty until InitializeAsync runs; while empty, Continue goes back.
        /// </summary>
        string continueButtonPath = "";

        public ChooseViewModel(ICutJobManager cutJobManager, ISettings settings)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
            ChooseCuttersList.Add(new CutterSpec("cutter-portrait2"));
            ChooseCuttersList.Add(new CutterSpec("cutter-portrait3"));
            ChooseCuttersList.Add(new CutterSpec("cutter-cameo3"));
            ChooseCuttersList.Add(new CutterSpec("cutter-cameo4"));
            ChooseCuttersList.Add(new CutterSpec("cutter-cameo4plus"));
            ChooseCuttersList.Add(new CutterSpec("cutter-cameo4pro"));
        }


        private void OnRememberMachineTypeChanged(bool value)
        {
        }

        [RelayCommand]
        private Task Continue()
        {
            // Exact, case-sensitive comparison with the stored parameter text.
            if (continueButtonPath == "LoginViewModel")
                return NavigationService.TryAutoLogin();
            return NavigationService.GoBackAsync();
        }


        /// <summary>
        /// The cast accepts only a string or null, and any other parameter type throws; null also
        /// leads Continue to go back.
        /// </summary>
        public override Task InitializeAsync(object continuePath)
        {
            // Set up the path that is taken when leaving the active view
            continueButtonPath = (string)continuePath;

            return base.InitializeAsync(continuePath);
        }

        /**
      * Gets spec of the current cutter.
      */
        public CutterSpec GetCutterSpec()
        {
            // Matches by spec ID; returns null when the active cutter is not one of the six
            // listed.
            foreach (CutterSpec c in ChooseCuttersList)
            {
                if (c.CutterSpecID == cutJobManager.ActiveCutJob.GetCutter.CutterSpecID)
                {
                    return c;
                }
            }
            return null;
        }

        public void SetNewCutterSpec(string CutterSpecid)
        {
            // Re-selecting the active cutter leaves settings and the mat untouched.
            if (cutJobManager.ActiveCutJob.GetCutter.CutterSpecID == CutterSpecid)
            {
                return;
            }

            cutJobManager.ActiveCutJob.SetCutter(CutterSpecid);
            settings.MachineType = CutterSpecid;
            settings.MatSize = null;
            settings.MediaSize = null;
            // Runs after the saved sizes are cleared, giving the new cutter its default mat.
            cutJobManager.ActiveCutJob.SetDefaultMatForCutter();
        }
    }
}
