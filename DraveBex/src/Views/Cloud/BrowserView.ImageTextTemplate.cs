/*
 * Builds a control template for an image above a caption. Every value comes through
 * TemplateBinding from the control that uses the template: Command, Image, SelectedImage, Text and
 * IsSelected. Tapping anywhere in the stack runs that control's Command. When IsSelected is true,
 * the image switches to SelectedImage and the caption turns from LightGrey to SilhouetteBlue.
 */
using Xamarin.Forms;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private View LoadImageTextTemplate()
        {
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End
            };

            var tap = new TapGestureRecognizer();
            // The recognizer is attached to the whole stack, so a tap on the image or on the
            // caption fires the same Command, which gets no parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new TemplateBinding("Command"));
            layout.GestureRecognizers.Add(tap);

            var image = new Image
            {
                WidthRequest = 50d,
                MinimumWidthRequest = 40d
            };
            // Shows Image normally; the trigger below replaces it only while IsSelected is true.
            image.SetBinding(Image.SourceProperty, new TemplateBinding("Image"));

            var imageTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new TemplateBinding("IsSelected"),
                Value = "True"
            };
            // When IsSelected turns false again, the trigger's setter is undone and the image goes
            // back to the plain Image binding.
            imageTrigger.Setters.Add(new Setter
            {
                Property = Image.SourceProperty,
                Value = new TemplateBinding("SelectedImage")
            });
            image.Triggers.Add(imageTrigger);
            layout.Children.Add(image);

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 14d,
                TextColor = (Color)FindStaticResource("LightGrey")
            };
            label.SetBinding(Label.TextProperty, new TemplateBinding("Text"));

            var labelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new TemplateBinding("IsSelected"),
                Value = "True"
            };
            // The selected colour is read once, when the template is built, rather than tracking
            // later resource changes.
            labelTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindStaticResource("SilhouetteBlue")
            });
            label.Triggers.Add(labelTrigger);
            layout.Children.Add(label);

            return layout;
        }
    }
}
