/*
 * Builds the grid cell for a folder: a 76 by 76 thumbnail above its name, cut at two lines. A tap
 * runs the page view model's GoToFolderCommand with the folder item, and a long press is sent to
 * OnItemLongPressed through the same MultiGestureEffect.
 */
using DraveBex.ViewModels;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Effects;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private object LoadFolderDataTemplate()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(2)
            };
            // The binding source is the page, so the command comes from the page's view model,
            // while the parameter "." is the folder item itself.
            layout.SetBinding(MultiGestureEffect.TappedCommandProperty, new Binding("BindingContext.GoToFolderCommand", source: this));
            layout.SetBinding(MultiGestureEffect.TappedCommandParameterProperty, new Binding("."));

            var gestureEffect = new MultiGestureEffect();
            gestureEffect.LongPressed += OnItemLongPressed;
            layout.Effects.Add(gestureEffect);

            var thumbnail = new Image
            {
                HeightRequest = 76,
                WidthRequest = 76,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5)
            };
            var folderImage = new ImageResourceExtension { Source = "lib_folder.png" };
            // When an item's Thumbnail is null, the image falls back to the bundled folder icon.
            thumbnail.SetBinding(Image.SourceProperty, new Binding("Thumbnail")
            {
                TargetNullValue = ((IMarkupExtension)folderImage).ProvideValue(null)
            });
            layout.Children.Add(thumbnail);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                HeightRequest = 36
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            // A GreyText entry in the page's resources wins; the application resources are
            // consulted only if the page has none.
            if (!Resources.TryGetValue("GreyText", out var greyText))
                Application.Current.Resources.TryGetValue("GreyText", out greyText);
            nameLabel.TextColor = (Color)greyText;
            layout.Children.Add(nameLabel);

            return layout;
        }
    }
}
