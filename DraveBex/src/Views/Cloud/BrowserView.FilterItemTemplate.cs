/*
 * Builds the button used for each filter entry. The entry's own value is shown as text through the
 * Translate converter, and the FlexSelectionList can select it.
 */
using System.Collections.Generic;
using DraveBex.ViewModels;
using DraveBex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private object LoadFilterItemTemplate()
        {
            var button = new Button();
            button.SetBinding(Button.TextProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("Translate")));
            button.StyleClass = new List<string> { "Filter" };
            button.Style = (Style)FindStaticResource("SelectedFilterStyle");
            button.HeightRequest = 40;
            button.Margin = new Thickness(6, 3);
            button.SetValue(FlexSelectionList.IsSelectableProperty, true);
            // A width of -1 leaves the width unset on non-tablet devices; tablets get a fixed 150.
            button.WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 150 : -1;
            // On phones, a relative basis of 0.5 makes each button take half a row, so two fit per
            // line.
            FlexLayout.SetBasis(button, Device.Idiom == TargetIdiom.Phone ? new FlexBasis(0.5f, true) : FlexBasis.Auto);
            return button;
        }
    }
}
