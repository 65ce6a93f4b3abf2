/*
 * Code-behind for a settings page that forwards switch toggles and save-button clicks for two
 * carriages to its view model, passing index 0 for carriage 1 and 1 for carriage 2.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveBex.ViewModels.Send;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifySettingsView : ContentPageView
    {
        private readonly ModifySettingsViewModel viewModel;
        
        public ModifySettingsView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets the BindingContext from the XAML; the
            // cast throws if that context is any other type.
            this.viewModel = (ModifySettingsViewModel)this.BindingContext;
        }

        private void IntelligentPathTechnologyCarriage1_ValueToggled(object sender, ToggledEventArgs e)
        {
            // The property is updated before the tracing call for carriage index 0.
            this.viewModel.Ipt1 = e.Value;
            this.viewModel.ToggleIntelligentPathTracing(0, e.Value);
        }

        private void IntelligentPathTechnologyCarriage2_ValueToggled(object sender, ToggledEventArgs e)
        {
            // Same pattern as carriage 1, using index 1.
            this.viewModel.Ipt2 = e.Value;
            this.viewModel.ToggleIntelligentPathTracing(1, e.Value);
        }

        private void SaveNewSettingsCarriage1_Clicked(object sender, EventArgs e)
        {
            this.viewModel.ShowSaveSettingsDialogExec(0);
        }

        private void SaveNewSettingsCarriage2_Clicked(object sender, EventArgs e)
        {
            this.viewModel.ShowSaveSettingsDialogExec(1);
        }
    }
}
