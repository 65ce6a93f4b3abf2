/*
 * Builds in code the default slide layout: a framed picture in the top row, and below it a header
 * with a grey numbered badge and the translated title, followed by one panel chosen by slide. The
 * slide's BindingContext is a SendSlide value that supplies the picture, the title key and the
 * text key. Tool names and the blade depth come from the enclosing ContentPage's BindingContext.
 * The LoadTools slide shows the tool loader and every other slide shows an instruction label.
 * Resources come from FindResource, which searches parentValues before the application dictionary.
 */
using DraveBex.Models;
using BRADETO.XamarinFormsUtils;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    public partial class SendSlideshowResorces : ResourceDictionary
    {
        private sealed partial class DefaultSlideTemplate
        {
            internal object LoadDataTemplate()
            {
                // Thickness(0, 16) gives the slide no side margin and 16 above and below.
                var slide = new Grid
                {
                    StyleId = "slide",
                    Margin = new Thickness(0, 16),
                };
                // Two equal star rows split the height in half: row 0 holds the picture, and row 1
                // holds the header and the panel.
                slide.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                slide.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // On a phone the frame gets 16 on every side; on a tablet it gets 50 on the left
                // and right and nothing vertically. The OnIdiom value becomes one Thickness for
                // the running device when it is assigned.
                var imageFrame = new Frame
                {
                    Style = (Style)FindResource("ImageFrame"),
                    Margin = new OnIdiom<Thickness>
                    {
                        Phone = new Thickness(16),
                        Tablet = new Thickness(50, 0, 50, 0),
                    },
                };
                Grid.SetRow(imageFrame, 0);

                var image = new Image { Margin = new Thickness(16) };
                // The slide value and the pattern make_{0}.png both go to ImageResource, which
                // supplies the picture for that slide.
                image.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("ImageResource"), converterParameter: "make_{0}.png"));
                imageFrame.Content = image;
                slide.Children.Add(imageFrame);

                var content = new StackLayout();
                Grid.SetRow(content, 1);

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 0),
                };

                // A 30 by 30 frame with corner radius 30 and no padding draws the grey badge
                // behind the slide number.
                var numberFrame = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 30,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HasShadow = false,
                    BackgroundColor = Color.Gray,
                };

                // A bottom padding of 5 inside the 30-high badge shifts the digit upwards.
                var numberLabel = new Label
                {
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(0, 0, 0, 5),
                    TextColor = Color.White,
                };
                // Reads Position from the slide grid's parent rather than from the BindingContext,
                // and realSlideNumber converts it to the number shown.
                numberLabel.SetBinding(Label.TextProperty, new Binding("Parent.Position", converter: (IValueConverter)FindResource("realSlideNumber"), source: slide));
                numberFrame.Content = numberLabel;
                header.Children.Add(numberFrame);

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("Translate"), converterParameter: "Make_{0:G}_Title"));
                titleLabel.FontFamily = (string)FindResource("RedHatDisplayBoldFontFamily");
                // GreyText applies in the light theme and SilhouetteLightGrey in the dark theme.
                titleLabel.SetOnAppTheme(Label.TextColorProperty, FindResource("GreyText"), FindResource("SilhouetteLightGrey"));
                header.Children.Add(titleLabel);
                content.Children.Add(header);

                // Index comes from isEqualTo, which compares the slide value with
                // SendSlide.LoadTools. TrueView and FalseView are assigned below.
                var selector = new ViewSelector();
                selector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)FindResource("isEqualTo"), converterParameter: SendSlide.LoadTools));

                var loadTools = new LoadToolsView();
                // The tool loader's BindingContext is the page's LoadToolsContext, found by
                // walking up to the nearest ContentPage.
                loadTools.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.LoadToolsContext", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
                selector.TrueView = loadTools;

                var instructionLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(20, 10, 20, 0),
                };
                instructionLabel.SetOnAppTheme(Label.TextColorProperty, FindResource("GreyText"), FindResource("SilhouetteLightGrey"));

                var instructionText = new MultiBinding
                {
                    Converter = (IMultiValueConverter)FindResource("TranslateFormat"),
                    ConverterParameter = "Make_{0:G}_Text",
                };
                // TranslateFormat receives four values in this order: the slide value, both
                // translated tool names, and the first tool's blade depth.
                instructionText.Bindings.Add(new Binding("."));
                instructionText.Bindings.Add(new Binding("BindingContext.Tool1Name", converter: (IValueConverter)FindResource("Translate"), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
                instructionText.Bindings.Add(new Binding("BindingContext.Tool2Name", converter: (IValueConverter)FindResource("Translate"), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
                instructionText.Bindings.Add(new Binding("BindingContext.BladeDepthTool1", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
                instructionLabel.SetBinding(Label.TextProperty, instructionText);
                selector.FalseView = instructionLabel;

                content.Children.Add(selector);
                slide.Children.Add(content);
                return slide;
            }

            /// <summary>
            /// Searches parentValues in order, reading a ResourceDictionary directly and a
            /// VisualElement through its Resources, then tries the application resources. It throws
            /// KeyNotFoundException when no source has the key. parentValues must be set before any
            /// lookup, because it is enumerated directly.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object value))
                        return value;
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object providedValue))
                        return providedValue;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
