/*
 * Builds one breadcrumb entry of the folder stack, made of three labels in a row. Every folder
 * except the current one shows as a link, while the current folder shows as plain bold black text.
 * A ">>" separator follows each folder except the innermost one. Tapping a link runs the page view
 * model's GoToFolderInStackCommand with that folder item as its parameter.
 */
using BRADETO.XamarinFormsUtils;
using Xamarin.Forms;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private object LoadFolderStackItemTemplate()
        {
            var linkLabel = new LinkLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                TextFormat = "{0}",
                FontSize = 18.0,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                LinkColor = (Color)Application.Current.Resources["SilhouetteBlue"]
            };
            linkLabel.SetBinding(LinkLabel.LinkTextProperty, "Name");
            // The "not" converter inverts IsCurrentFolder, so the link and the plain label below
            // are never visible together.
            linkLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsCurrentFolder", converter: (IValueConverter)Application.Current.Resources["not"]));
            // The source is the page itself, so the command is taken from the page's view model
            // and not from the folder item bound to this template.
            linkLabel.SetBinding(LinkLabel.CommandProperty,
                new Binding("BindingContext.GoToFolderInStackCommand", source: this));
            linkLabel.SetBinding(LinkLabel.CommandParameterProperty, ".");

            var currentLabel = new Label
            {
                FontSize = 18.0,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            currentLabel.SetBinding(Label.TextProperty, "Name");
            currentLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCurrentFolder");

            var separatorLabel = new Label
            {
                Text = ">>",
                FontSize = 18.0,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            // Hidden on the innermost folder so the breadcrumb does not end with a dangling
            // separator.
            separatorLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsInnermostFolder", converter: (IValueConverter)Application.Current.Resources["not"]));

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    linkLabel,
                    currentLabel,
                    separatorLabel
                }
            };
            return stackLayout;
        }
    }
}
