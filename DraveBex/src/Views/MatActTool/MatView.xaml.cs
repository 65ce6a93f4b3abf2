/*
 * Code-behind for a Xamarin.Forms page that reads its view model from the XAML-set binding context
 * and routes item gestures: a long press toggles a material's favorite through the view model,
 * while a tap selects it in the list.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Localization;

using DraveBex.ViewModels.MatActTool;
using DraveBex.ViewModels.Controls;

namespace DraveBex.Views.MatActTool
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatView : ContentPage
    {
        private MatViewModel _viewModel;

        public MatView()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because the XAML assigns BindingContext.
            _viewModel = (MatViewModel) BindingContext;
        }
        
        void OnMaterialLongPressed(object sender, EventArgs e)
        {
            // The gesture source's BindingContext is the list item; other context types are
            // ignored.
            MaterialViewModel material = (sender as BindableObject).BindingContext as MaterialViewModel;
            if (material == null)
                return;

            _viewModel.ToggleFavoriteMaterial(material);
        }

        void OnMaterialTapped(object sender, EventArgs e)
        {
            MaterialViewModel material = (sender as BindableObject).BindingContext as MaterialViewModel;
            if (material != null)
                materialList.SelectedItem = material;
        }
    }
}
