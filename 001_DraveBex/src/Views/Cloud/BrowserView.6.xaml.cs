using System.Collections.Generic;
using DraveBex.Loaders;
using DraveBex.ViewModels;
using DraveBex.Views.Controls;
using ValdaNex.Models;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Cloud
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserView : ContentPage
    {
        public BrowserView()
        {
            InitializeComponent();
        }

        private DataTemplate CreateFilterButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new Button();
                button.SetBinding(Button.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("Translate")));
                button.StyleClass = new List<string> { "Filter" };
                button.Style = (Style)FindResource("SelectedFilterStyle");
                button.HeightRequest = 40;
                button.Margin = new Thickness(6, 3);
                button.SetValue(FlexSelectionList.IsSelectableProperty, true);
                button.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 150 : -1;
                FlexLayout.SetBasis(button, Device.Idiom == TargetIdiom.Phone ? new FlexBasis(0.5f, true) : FlexBasis.Auto);
                return button;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
