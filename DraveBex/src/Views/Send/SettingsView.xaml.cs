/*
 * Code-behind for a settings page whose view model is read from the page's binding context once
 * the XAML is loaded. Material, action and tool buttons pass the clicked button's carriage to
 * matching async view-model methods, and the mirror and auto cross-cut switches forward their new
 * values to it. Other buttons form a single-selection group through visual states, which a repeat
 * click toggles off. Each time the page appears, every shape in the main scene is deselected.
 */
using DraveBex.ViewModels.Send;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        SettingsViewModel viewModel;

        public object SelectedButton { get; set; }

        private View changeSelectedButton;
        private View selectedButton;

        public SettingsView()
        {
            InitializeComponent();
            // Read after InitializeComponent so the XAML-built binding context is available; every
            // handler below calls through this field.
            this.viewModel = (SettingsViewModel)BindingContext;

            Appearing += SettingsView_Appearing;

            // Evaluated once here: mirroring can only be toggled when registration marks are
            // hidden.
            mirrorSwitch.IsEnabled = !App.mainscene.ShowRegMarks;
        }

        public async void ChangeMaterial_Clicked(object sender, EventArgs e)
        {
            // Any ClassId other than "Carriage1" maps to carriage 1, so "Carriage2" gives 1 and
            // "Carriage1" gives 0; the same mapping is repeated in the two handlers below.
            changeSelectedButton = (Button)sender;

            //to determine what carriage to change value
            int carriage = changeSelectedButton.ClassId.Equals("Carriage1") ? 0 : 1;

            //selection async
            await viewModel.MatAsync(carriage);
        }

        public async void ChangeAction_Clicked(object sender, EventArgs e)
        {
            changeSelectedButton = (Button)sender;


            //to determine what carriage to change value
            int carriage = changeSelectedButton.ClassId.Equals("Carriage1") ? 0 : 1;

            //selection async
            await viewModel.ActionAsync(carriage);
        }

        public async void ChangeTool_Clicked(object sender, EventArgs e)
        {
            changeSelectedButton = (Button)sender;


            //to determine what carriage to change value
            int carriage = changeSelectedButton.ClassId.Equals("Carriage1") ? 0 : 1;

            //selection async
            await viewModel.ToolAsync(carriage);
        }

        private void MirrorSwitch_ValueToggled(object sender, ToggledEventArgs e)
        {
            viewModel.OnMirrorDesignValueToggled(e.Value);
        }

        View SelectedView
        {
            get { return selectedButton; }
            set
            {
                // A new view moves the Selected state from the old one to it, with null meaning no
                // selection.
                if (selectedButton != value)
                {

                    // Normalize the current selection
                    if (selectedButton != null)
                    {
                        VisualStateManager.GoToState(selectedButton, VisualStateManager.CommonStates.Normal);
                    }

                    // Set new selection
                    if (value != null)
                    {
                        VisualStateManager.GoToState(value, VisualStateManager.CommonStates.Selected);
                    }

                    selectedButton = value;

                }
                else
                {
                    // Assigning the already selected view toggles it off: it returns to Normal and
                    // nothing stays selected.
                    VisualStateManager.GoToState(selectedButton, VisualStateManager.CommonStates.Normal);
                    selectedButton = null;
                }
            }
        }

        void OnSelectableButtonClick(View view)
        {
            // View click handler
            object obj = view.BindingContext;

            // Select only if the view has a binding context
            if (obj != null)
            {
                this.SelectedView = view;
                // After the toggle above, the first click on a button stores its binding context
                // and a second click on it stores null.
                this.SelectedButton = selectedButton == view ? obj : null;

            }
        }

        private void SettingsView_Appearing(object sender, EventArgs e)
        {
            // Runs on every Appearing, not just the first, so shapes selected elsewhere start
            // unselected here.
            App.mainscene.Shapes.SetSelections(false);
        }

        void OnButtonClicked(object sender, System.EventArgs e)
        {
            var selectedButton = (Button)sender;
            this.OnSelectableButtonClick(selectedButton);
        }

        private void AutoCrossCut_ValueToggled(object sender, ToggledEventArgs e)
        {
            this.viewModel.OnAutoCrossCutValueToggled(e.Value);
        }
    }
}
