/*
 * Builds the slides for Curio2SlideTemplate, Cameo5SlideTemplate and bi from helpers in
 * SlideTemplate. Each LoadDataTemplate passes Slide a body made of nested When selectors that test
 * the slide's SendSlide value one case at a time and fall through to the last argument. Slide
 * wraps that body with the framed picture, the numbered badge and the translated title. Panels
 * bind to the enclosing ContentPage through PageBinding. Text, LoadTools, Preheat and
 * PreheatButton each build a fresh view on every call, so each branch gets its own element.
 * Unknown resource keys give null.
 */
using DraveBex.Models;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
    public partial class SendSlideshowResorces : ResourceDictionary
    {
        // Curio 2: tools, media thickness detection, heat pen and the guide link on the tray slide.
        private sealed partial class Curio2SlideTemplate : SlideTemplate
        {
            internal object LoadDataTemplate()
            {
                // The tray link is an ordinary slide text label, underlined and made tappable.
                // root must be set before this runs, because its handler is attached here.
                var link = Text();
                link.TextDecorations = TextDecorations.Underline;
                var tap = new TapGestureRecognizer();
                tap.Tapped += root.Curio2HyperlinkTapped;
                link.GestureRecognizers.Add(tap);

                // The thickness detection view binds to the page's DetectMediaThicknessContext,
                // not to LoadToolsContext.
                var thickness = new DetectMediaThicknessView();
                thickness.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.DetectMediaThicknessContext"));

                // Cases are tested top down: Curio2LoadToolsContinued,
                // Curio2DetectThicknessButtons, Curio2MakeWithHeatpen, then Curio2ChooseTray,
                // which shows the underlined link. Any other slide shows plain text.
                return Slide(
                    When(SendSlide.Curio2LoadToolsContinued, Stack(Text(), LoadTools()),
                    When(SendSlide.Curio2DetectThicknessButtons, Stack(Text(), thickness),
                    When(SendSlide.Curio2MakeWithHeatpen, Stack(Text(), PreheatButton()),
                    When(SendSlide.Curio2ChooseTray, link, Text())))));
            }
        }

        // Cameo 5: tools, preheat, heat pen and the electrostatic cart.
        private sealed partial class Cameo5SlideTemplate : SlideTemplate
        {
            internal object LoadDataTemplate()
            {
                // The chain is tools, preheat, heat pen text with its button, then the
                // electrostatic connection view, and plain text for any other slide.
                // ConnectElectrostaticView gets no binding here.
                return Slide(
                    When(SendSlide.Cameo5LoadToolsContinued, LoadTools(),
                    When(SendSlide.Cameo5Preheat, Preheat(),
                    When(SendSlide.Cameo5MakeWithHeatpen, Stack(Text(), PreheatButton()),
                    When(SendSlide.Cameo5ConnectElectrostatic, new ConnectElectrostaticView(), Text())))));
            }
        }

        // Cameo Pro Mk2: tools, preheat and heat pen.
        private sealed partial class bi : SlideTemplate
        {
            internal object LoadDataTemplate()
            {
                // Three cases, tested in order, and plain text for any other slide.
                return Slide(
                    When(SendSlide.CameoProMK2LoadToolsContinued, LoadTools(),
                    When(SendSlide.CameoProMK2Preheat, Preheat(),
                    When(SendSlide.CameoProMK2MakeItWithHeatPen, Stack(Text(), PreheatButton()), Text()))));
            }
        }

        /// <summary>
        /// What the templates of the newer cutters share with Portrait4SlideTemplate: the slide's picture, number and title,
        /// its text, and the controls some slides host (bound to the page's contexts).
        /// </summary>
        private abstract class SlideTemplate
        {
            /// <summary>
            /// Resource enumerates this array directly, so it must be assigned before any builder
            /// runs.
            /// </summary>
            internal object[] parentValues;
            internal SendSlideshowResorces root;

            /// <summary>
            /// The body goes in row 1 under the header. The picture frame gets no row and so takes
            /// row 0.
            /// </summary>
            protected Grid Slide(View body)
            {
                var slide = new Grid { StyleId = "slide", Margin = new Thickness(0, 16) };
                slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var image = new Image { Margin = new Thickness(16) };
                image.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)Resource("ImageResource"), converterParameter: "make_{0}.png"));
                var imageFrame = new Frame
                {
                    Style = (Style)Resource("ImageFrame"),
                    Margin = new OnIdiom<Thickness> { Phone = new Thickness(16), Tablet = new Thickness(50, 0, 50, 0) },
                    Padding = new Thickness(0),
                    Content = image
                };
                slide.Children.Add(imageFrame);

                var numberLabel = new Label
                {
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(0, 0, 0, 5),
                    TextColor = Color.White
                };
                // The position of the grid's host, not the slide value, drives the badge number
                // through realSlideNumber.
                numberLabel.SetBinding(Label.TextProperty, new Binding("Parent.Position", converter: (IValueConverter)Resource("realSlideNumber"), source: slide));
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
                    Content = numberLabel
                };

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    FontFamily = (string)Resource("RedHatDisplayBoldFontFamily")
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)Resource("Translate"), converterParameter: "Make_{0:G}_Title"));
                titleLabel.SetOnAppTheme<object>(Label.TextColorProperty, Resource("GreyText"), Resource("SilhouetteLightGrey"));

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 0),
                    Children = { numberFrame, titleLabel }
                };
                // The header and the caller's body stack vertically in the lower half.
                var content = new StackLayout { Children = { header, body } };
                Grid.SetRow(content, 1);
                slide.Children.Add(content);
                return slide;
            }

            /// <summary>The slide's text "Make_{slide}_Text", formatted with the tools and blade depths.</summary>
            protected Label Text()
            {
                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(20, 10, 20, 0)
                };
                label.SetOnAppTheme<object>(Label.TextColorProperty, Resource("GreyText"), Resource("SilhouetteLightGrey"));
                var translate = (IValueConverter)Resource("Translate");
                // Five values go to TranslateFormat. The last four come from the page, so the text
                // is complete only once the slide sits inside a ContentPage.
                label.SetBinding(Label.TextProperty, new MultiBinding
                {
                    Converter = (IMultiValueConverter)Resource("TranslateFormat"),
                    ConverterParameter = "Make_{0:G}_Text",
                    Bindings =
                    {
                        new Binding("."),
                        PageBinding("BindingContext.Tool1Name", translate),
                        PageBinding("BindingContext.Tool2Name", translate),
                        PageBinding("BindingContext.BladeDepthTool1"),
                        PageBinding("BindingContext.BladeDepthTool2")
                    }
                });
                return label;
            }

            /// <summary>
            /// Builds one step of a case chain: isEqualTo compares the bound slide value with
            /// slide, and the selector holds both views. Passing another When as falseView adds the
            /// next test. For example, When(A, x, When(B, y, z)) gives x on A, y on B and z
            /// otherwise.
            /// </summary>
            protected View When(SendSlide slide, View trueView, View falseView)
            {
                var selector = new ViewSelector { TrueView = trueView, FalseView = falseView };
                selector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)Resource("isEqualTo"), converterParameter: slide));
                return selector;
            }

            /// <summary>
            /// Children keep the order of the arguments.
            /// </summary>
            protected static StackLayout Stack(params View[] views)
            {
                var stack = new StackLayout();
                foreach (var view in views)
                    stack.Children.Add(view);
                return stack;
            }

            /// <summary>
            /// The tool loader and Preheat both bind to the page's LoadToolsContext.
            /// </summary>
            protected View LoadTools()
            {
                var view = new LoadToolsView();
                view.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.LoadToolsContext"));
                return view;
            }

            protected View Preheat()
            {
                var view = new PreheatView();
                view.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.LoadToolsContext"));
                return view;
            }

            /// <summary>The heat pen's button: turns it on, then counts down until it is hot (as in Portrait4SlideTemplate).</summary>
            protected Button PreheatButton()
            {
                var button = new Button
                {
                    Style = (Style)Resource("RoundedButtonStyle"),
                    Margin = new Thickness(0, 5, 0, 0),
                    VerticalOptions = LayoutOptions.End
                };
                // Bound to LoadToolsContext so that PreheatButtonState, StartPreheatCommand and
                // Countdown in the triggers resolve there.
                button.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.LoadToolsContext"));
                var grey = Color.FromHex("#B7B7B7");
                // Only Ready carries a command. In Heating and Insert the button is disabled and
                // grey, and in Heated it is disabled with a transparent background and border.
                button.Triggers.Add(State("Ready", Translate("PreheatTurnOn"), true, Resource("SilhouetteBlue"), new Binding("StartPreheatCommand")));
                // The Heating text is a binding to Countdown, formatted through
                // TranslateFormatValue with the PreheatHeating key.
                button.Triggers.Add(State("Heating", new Binding("Countdown", converter: (IValueConverter)Resource("TranslateFormatValue"), converterParameter: "PreheatHeating"), false, grey));
                button.Triggers.Add(State("Heated", Translate("PreheatReady"), false, Color.Transparent));
                button.Triggers.Add(State("Insert", Translate("PreheatInsertHeatPen"), false, grey));
                return button;
            }

            /// <summary>
            /// Builds one DataTrigger per state string. While PreheatButtonState equals state, it
            /// sets the text, IsEnabled, and the same colour for background and border. text may be
            /// a string or a Binding, and a Binding is applied as a binding.
            /// </summary>
            private static DataTrigger State(string state, object text, bool enabled, object colour, Binding command = null)
            {
                var trigger = new DataTrigger(typeof(Button)) { Binding = new Binding("PreheatButtonState"), Value = state };
                trigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = text });
                trigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = enabled });
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = colour });
                trigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = colour });
                // The command setter is added only when a binding is passed.
                if (command != null)
                    trigger.Setters.Add(new Setter { Property = Button.CommandProperty, Value = command });
                return trigger;
            }

            /// <summary>
            /// Resolves the translation key once, with no service provider, and casts the result to
            /// string.
            /// </summary>
            private static string Translate(string key) =>
                (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            /// <summary>
            /// Uses the nearest ContentPage ancestor as the source, so the path starts at the page
            /// and ignores the element's own BindingContext.
            /// </summary>
            protected static Binding PageBinding(string path, IValueConverter converter = null)
            {
                return new Binding(path, converter: converter, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)));
            }

            /// <summary>
            /// The first match wins: parentValues in order, a ResourceDictionary by key, a
            /// VisualElement through its Resources, then the application resources. An unknown key
            /// gives null instead of the KeyNotFoundException thrown in CameoSlideTemplate.
            /// </summary>
            protected object Resource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object value))
                        return value;
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                return null;
            }
        }
    }
}
