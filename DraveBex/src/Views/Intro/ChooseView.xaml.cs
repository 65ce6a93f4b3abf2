/*
 * Lists the view model's cutter specs, preselects its current spec, and sends a newly picked
 * spec's ID back to it. A pick also enables the continue and remember controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRADETO.XamarinFormsUtils.Localization;

using DraveBex.ViewModels;
using DraveBex.ViewModels.Intro;
using DraveBex.Cutting;

namespace DraveBex.Views.Intro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseView : ContentPage
    {
        ChooseViewModel _viewModel;
        public ChooseView()
        {
            InitializeComponent();
            // Read after InitializeComponent, which may set BindingContext from the XAML; the cast
            // throws if the context is not a ChooseViewModel.
            _viewModel = (ChooseViewModel)BindingContext;
        chooseList.ItemsSource = _viewModel.ChooseCuttersList;

        }

        protected override void OnAppearing()
        {
            // Runs on each appearance, so the highlighted item follows the view model's current
            // spec.
            chooseList.SelectedItem = _viewModel.GetCutterSpec();
            base.OnAppearing();
        }

        void ActionList_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used.
            var SelectedCutter = (CutterSpec)e.CurrentSelection[0];
            _viewModel.SetNewCutterSpec(SelectedCutter.CutterSpecID);

            Continue.IsEnabled = true;
            Remember.IsEnabled = true;
            RememberLabel.IsEnabled = true;
        }

    }

}
