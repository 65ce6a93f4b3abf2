/*
 * Builds in code the slide layout for Portrait4SlideTemplate: a framed picture, a numbered and
 * translated title, and below them one of four panels chosen by the slide's SendSlide value. The
 * panels bind to the enclosing ContentPage's BindingContext, mostly its LoadToolsContext, through
 * one shared relative source. A chain of three selectors tests Portrait4LoadToolsContinued2,
 * Portrait4Preheat and Portrait4MakeWithHeatpen in that order, and falls back to formatted
 * instruction text. The heat pen button changes its text, colour, enabled state and command
 * through data triggers. LookupResource yields null for unknown keys.
 */
using DraveBex.Models;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls {
    public partial class SendSlideshowResorces : global::Xamarin.Forms.ResourceDictionary
    {
        private sealed partial class Portrait4SlideTemplate
        {
            /// <summary>
            /// LookupResource enumerates this array, so it must be assigned before LoadDataTemplate
            /// runs.
            /// </summary>
            internal object[] parentValues;
            internal SendSlideshowResorces root;

            internal object LoadDataTemplate()
            {
                Grid slide = new Grid
                {
                    StyleId = "slide",
                    Margin = new Thickness(0, 16)
                };
                slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                Frame imageFrame = new Frame
                {
                    Style = (Style)LookupResource("ImageFrame")
                };
                // A phone gets 16 on every side and a tablet gets 50 on the left and right. On any
                // other idiom no margin is set here, and the frame keeps whatever ImageFrame gives
                // it.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        imageFrame.Margin = new Thickness(16);
                        break;
                    case TargetIdiom.Tablet:
                        imageFrame.Margin = new Thickness(50, 0, 50, 0);
                        break;
                }
                // The padding is set as a local value after the style, so this zero overrides any
                // padding from ImageFrame.
                imageFrame.Padding = new Thickness(0);
                Grid.SetRow(imageFrame, 0);

                Image image = new Image();
                // The slide value and the pattern make_{0}.png go to ImageResource, which supplies
                // the picture for the slide.
                image.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)LookupResource("ImageResource"), converterParameter: "make_{0}.png"));
                image.Margin = new Thickness(16);
                imageFrame.Content = image;
                slide.Children.Add(imageFrame);

                StackLayout content = new StackLayout();
                Grid.SetRow(content, 1);

                StackLayout header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 0)
                };

                // The badge shape differs by platform: iOS gets corner radius 12 and a bottom
                // padding of -5, and Android gets radius 30 and no padding. Any other platform
                // keeps the Frame defaults for both.
                Frame numberFrame = new Frame();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    numberFrame.Padding = new Thickness(0, 0, 0, -5);
                    numberFrame.CornerRadius = 12;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    numberFrame.Padding = new Thickness(0);
                    numberFrame.CornerRadius = 30;
                }
                numberFrame.WidthRequest = 30;
                numberFrame.HeightRequest = 30;
                numberFrame.VerticalOptions = LayoutOptions.Center;
                numberFrame.HorizontalOptions = LayoutOptions.Center;
                numberFrame.HasShadow = false;
                numberFrame.BackgroundColor = Color.Gray;

                Label numberLabel = new Label();
                // The source is the slide grid, so Parent.Position is read from the grid's host,
                // and realSlideNumber turns that position into the badge number.
                numberLabel.SetBinding(Label.TextProperty, new Binding("Parent.Position", converter: (IValueConverter)LookupResource("realSlideNumber"), source: slide));
                numberLabel.FontSize = 20;
                numberLabel.VerticalTextAlignment = TextAlignment.Center;
                numberLabel.HorizontalTextAlignment = TextAlignment.Center;
                // A bottom padding of 5 inside the 30 by 30 badge shifts the digit upwards.
                numberLabel.Padding = new Thickness(0, 0, 0, 5);
                numberLabel.TextColor = Color.White;
                numberFrame.Content = numberLabel;
                header.Children.Add(numberFrame);

                Label titleLabel = new Label();
                // Binds to the slide value itself; Translate receives it together with the
                // Make_{0:G}_Title parameter to produce the title.
                titleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)LookupResource("Translate"), converterParameter: "Make_{0:G}_Title"));
                titleLabel.VerticalOptions = LayoutOptions.Center;
                titleLabel.HorizontalOptions = LayoutOptions.Center;
                titleLabel.HorizontalTextAlignment = TextAlignment.Center;
                titleLabel.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
                titleLabel.FontFamily = (string)LookupResource("RedHatDisplayBoldFontFamily");
                // GreyText applies in the light theme and SilhouetteLightGrey in the dark theme.
                // The generic argument is object because LookupResource returns object.
                titleLabel.SetOnAppTheme<object>(Label.TextColorProperty, LookupResource("GreyText"), LookupResource("SilhouetteLightGrey"));
                header.Children.Add(titleLabel);
                content.Children.Add(header);

                // One ancestor source is shared by every page binding below. Each binding still
                // resolves against the nearest ContentPage above its own element.
                RelativeBindingSource pageSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage));

                // First test in the chain: Portrait4LoadToolsContinued2 shows the tool loader.
                // Otherwise the decision passes to preheatSelector through FalseView, which is
                // wired at the end.
                ViewSelector loadToolsSelector = new ViewSelector();
                loadToolsSelector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)LookupResource("isEqualTo"), converterParameter: SendSlide.Portrait4LoadToolsContinued2));
                LoadToolsView loadToolsView = new LoadToolsView();
                loadToolsView.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.LoadToolsContext", source: pageSource));
                loadToolsSelector.TrueView = loadToolsView;

                // Second test: Portrait4Preheat shows the preheat view, which shares
                // LoadToolsContext with the tool loader.
                ViewSelector preheatSelector = new ViewSelector();
                preheatSelector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)LookupResource("isEqualTo"), converterParameter: SendSlide.Portrait4Preheat));
                PreheatView preheatView = new PreheatView();
                preheatView.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.LoadToolsContext", source: pageSource));
                preheatSelector.TrueView = preheatView;

                // Third test: Portrait4MakeWithHeatpen shows the heat pen grid. A slide that
                // matches none of the three tests ends at the instruction label.
                ViewSelector heatpenSelector = new ViewSelector();
                heatpenSelector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)LookupResource("isEqualTo"), converterParameter: SendSlide.Portrait4MakeWithHeatpen));

                // Two equal star rows; the heat pen text goes in row 0.
                Grid heatpenGrid = new Grid();
                heatpenGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                heatpenGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                Label heatpenLabel = new Label();
                Grid.SetRow(heatpenLabel, 0);
                heatpenLabel.HorizontalTextAlignment = TextAlignment.Center;
                heatpenLabel.VerticalOptions = LayoutOptions.Center;
                heatpenLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                heatpenLabel.Margin = new Thickness(20, 10, 20, 0);
                heatpenLabel.SetOnAppTheme<object>(Label.TextColorProperty, LookupResource("GreyText"), LookupResource("SilhouetteLightGrey"));
                // Only the slide value is bound here, so this text is formatted without tool names
                // or depths.
                MultiBinding heatpenText = new MultiBinding
                {
                    Converter = (IMultiValueConverter)LookupResource("TranslateFormat"),
                    ConverterParameter = "Make_{0:G}_Text"
                };
                heatpenText.Bindings.Add(new Binding("."));
                heatpenLabel.SetBinding(Label.TextProperty, heatpenText);
                heatpenGrid.Children.Add(heatpenLabel);

                Button preheatButton = new Button();
                Grid.SetRow(preheatButton, 2);
                preheatButton.Style = (Style)LookupResource("RoundedButtonStyle");
                preheatButton.Margin = new Thickness(0, 5, 0, 0);
                // This is the text shown when no trigger matches: PreheatButtonStatus, translated.
                // The BindingContext set below is the page's LoadToolsContext, so this path and
                // every trigger path resolve there.
                preheatButton.SetBinding(Button.TextProperty, new Binding("PreheatButtonStatus", converter: (IValueConverter)LookupResource("Translate")));
                preheatButton.VerticalOptions = LayoutOptions.End;
                preheatButton.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.LoadToolsContext", source: pageSource));

                // Each trigger compares PreheatButtonState with a string. In the Ready state the
                // button is enabled, uses SilhouetteBlue for its background and border, and runs
                // StartPreheatCommand.
                DataTrigger readyTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("PreheatButtonState"),
                    Value = "Ready"
                };
                // The TranslateExtension is asked for its value once, here, with no service
                // provider, and the result becomes this setter's fixed text.
                readyTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = ((IMarkupExtension)new TranslateExtension { Text = "PreheatTurnOn" }).ProvideValue(null) });
                // A Binding used as a setter value is applied as a binding, so the command comes
                // from the LoadToolsContext while Ready holds. No other state sets a command.
                readyTrigger.Setters.Add(new Setter { Property = Button.CommandProperty, Value = new Binding("StartPreheatCommand") });
                readyTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
                readyTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = LookupResource("SilhouetteBlue") });
                readyTrigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = LookupResource("SilhouetteBlue") });
                preheatButton.Triggers.Add(readyTrigger);

                DataTrigger heatingTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("PreheatButtonState"),
                    Value = "Heating"
                };
                // While Heating, the text is bound to Countdown and formatted through
                // TranslateFormatValue with the PreheatHeating key, and the button is disabled and
                // grey.
                heatingTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = new Binding("Countdown", converter: (IValueConverter)LookupResource("TranslateFormatValue"), converterParameter: "PreheatHeating") });
                heatingTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                heatingTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#B7B7B7") });
                heatingTrigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#B7B7B7") });
                preheatButton.Triggers.Add(heatingTrigger);

                DataTrigger heatedTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("PreheatButtonState"),
                    Value = "Heated"
                };
                // Heated: the button is disabled and its background and border become transparent,
                // leaving only the PreheatReady text.
                heatedTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = ((IMarkupExtension)new TranslateExtension { Text = "PreheatReady" }).ProvideValue(null) });
                heatedTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                heatedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
                heatedTrigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.Transparent });
                preheatButton.Triggers.Add(heatedTrigger);

                DataTrigger insertTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = new Binding("PreheatButtonState"),
                    Value = "Insert"
                };
                // Insert: the button is disabled and grey, as in Heating, with the fixed
                // PreheatInsertHeatPen text.
                insertTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = ((IMarkupExtension)new TranslateExtension { Text = "PreheatInsertHeatPen" }).ProvideValue(null) });
                insertTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                insertTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#B7B7B7") });
                insertTrigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromHex("#B7B7B7") });
                preheatButton.Triggers.Add(insertTrigger);

                heatpenGrid.Children.Add(preheatButton);
                heatpenSelector.TrueView = heatpenGrid;

                Label toolsLabel = new Label();
                toolsLabel.HorizontalTextAlignment = TextAlignment.Center;
                toolsLabel.VerticalOptions = LayoutOptions.Center;
                toolsLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                toolsLabel.Margin = new Thickness(20, 10, 20, 0);
                toolsLabel.SetOnAppTheme<object>(Label.TextColorProperty, LookupResource("GreyText"), LookupResource("SilhouetteLightGrey"));
                // Text for every other slide: the slide value, both translated tool names and both
                // blade depths go to TranslateFormat with the Make_{0:G}_Text parameter.
                MultiBinding toolsText = new MultiBinding
                {
                    Converter = (IMultiValueConverter)LookupResource("TranslateFormat"),
                    ConverterParameter = "Make_{0:G}_Text"
                };
                toolsText.Bindings.Add(new Binding("."));
                toolsText.Bindings.Add(new Binding("BindingContext.Tool1Name", converter: (IValueConverter)LookupResource("Translate"), source: pageSource));
                toolsText.Bindings.Add(new Binding("BindingContext.Tool2Name", converter: (IValueConverter)LookupResource("Translate"), source: pageSource));
                toolsText.Bindings.Add(new Binding("BindingContext.BladeDepthTool1", source: pageSource));
                toolsText.Bindings.Add(new Binding("BindingContext.BladeDepthTool2", source: pageSource));
                toolsLabel.SetBinding(Label.TextProperty, toolsText);

                // The chain is wired from the inside out. Only loadToolsSelector is added to the
                // layout, and the other selectors are reached through FalseView.
                heatpenSelector.FalseView = toolsLabel;
                preheatSelector.FalseView = heatpenSelector;
                loadToolsSelector.FalseView = preheatSelector;
                content.Children.Add(loadToolsSelector);
                slide.Children.Add(content);
                return slide;
            }

            /// <summary>
            /// Checks parentValues in order, a ResourceDictionary by key and a VisualElement
            /// through its Resources, then the application resources. An unknown key returns null,
            /// so casts such as (Style) at the call sites give null rather than throwing.
            /// </summary>
            object LookupResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryValue))
                    {
                        return dictionaryValue;
                    }
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object providerValue))
                    {
                        return providerValue;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                {
                    return applicationValue;
                }
                return null;
            }
        }
    }
}
