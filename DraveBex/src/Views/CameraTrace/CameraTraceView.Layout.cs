/*
 * Builds the trace page in code: a canvas, the tracing sliders and switch, fill buttons, a preview
 * button, and a dimmed colour-picker overlay whose visibility is bound. It also assigns the page's
 * named element fields.
 */
using ColorPicker;
using DraveBex.ViewModels;
using SkiaSharp.Views.Forms;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.CameraTrace {
    public partial class CameraTraceView : ContentPage {
        private void InitializeComponent() {
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = Translate("TraceImage");
            BackgroundColor = Color.White;

            var dividerColor = new Color(0.7176470756530762, 0.7176470756530762, 0.7176470756530762, 1d);

            var rootGrid = new Grid {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d,
                Padding = OnIdiomThickness(new Thickness(16, 0), new Thickness(50, 0))
            };

            var contentGrid = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(contentGrid, 0);

            CameraTraceGraphicsView = new SKCanvasView();
            Grid.SetRow(CameraTraceGraphicsView, 0);
            CameraTraceGraphicsView.PaintSurface += OnPaintSurface;
            CameraTraceGraphicsView.SizeChanged += CanvasSize_SizeChanged;
            CameraTraceGraphicsView.IgnorePixelScaling = true;
            contentGrid.Children.Add(CameraTraceGraphicsView);

            var settingsGrid = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Padding = OnIdiomThickness(new Thickness(10, 5), new Thickness(20, 0))
            };
            Grid.SetRow(settingsGrid, 1);

            var precisionLabel = new Label {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = PlatformLabelMargin(),
                TextColor = (Color)FindResource("HeaderGrey"),
                Text = Translate("Precision")
            };
            Grid.SetRow(precisionLabel, 0);
            Grid.SetColumn(precisionLabel, 0);
            settingsGrid.Children.Add(precisionLabel);

            var precisionSlider = new Slider {
                Minimum = 0d,
                Maximum = 255d
            };
            Grid.SetRow(precisionSlider, 1);
            Grid.SetColumn(precisionSlider, 0);
            precisionSlider.SetBinding(Slider.ValueProperty, "PrecisionThreshold");
            precisionSlider.ValueChanged += Precision_ValueChangedEvent;
            precisionSlider.HorizontalOptions = LayoutOptions.FillAndExpand;
            precisionSlider.VerticalOptions = LayoutOptions.FillAndExpand;
            precisionSlider.Margin = OnIdiomThickness(new Thickness(-15, -5, 0, -5), new Thickness(-15, 0, 30, 0));
            precisionSlider.MinimumTrackColor = (Color)FindResource("SilhouetteBlue");
            precisionSlider.MaximumTrackColor = (Color)FindResource("HeaderGrey");
            settingsGrid.Children.Add(precisionSlider);

            var invertLabel = new Label {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("HeaderGrey"),
                Text = Translate("Invert")
            };
            Grid.SetRow(invertLabel, 0);
            Grid.SetColumn(invertLabel, 1);
            settingsGrid.Children.Add(invertLabel);

            var invertSwitch = new Switch { IsToggled = false };
            Grid.SetRow(invertSwitch, 1);
            Grid.SetColumn(invertSwitch, 1);
            invertSwitch.Toggled += OnToggled_Invert;
            invertSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
            invertSwitch.HorizontalOptions = LayoutOptions.CenterAndExpand;
            settingsGrid.Children.Add(invertSwitch);

            var despeckleLabel = new Label {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = PlatformLabelMargin(),
                TextColor = (Color)FindResource("HeaderGrey"),
                Text = Translate("Despeckle")
            };
            Grid.SetRow(despeckleLabel, 2);
            Grid.SetColumn(despeckleLabel, 0);
            settingsGrid.Children.Add(despeckleLabel);

            var despeckleSlider = new Slider {
                Minimum = 0d,
                Maximum = 255d
            };
            Grid.SetRow(despeckleSlider, 3);
            Grid.SetColumn(despeckleSlider, 0);
            despeckleSlider.SetBinding(Slider.ValueProperty, "DespeckleThreshold");
            despeckleSlider.ValueChanged += Despeckle_ValueChangedEvent;
            despeckleSlider.HorizontalOptions = LayoutOptions.FillAndExpand;
            despeckleSlider.VerticalOptions = LayoutOptions.CenterAndExpand;
            despeckleSlider.MinimumTrackColor = (Color)FindResource("SilhouetteBlue");
            despeckleSlider.Margin = OnIdiomThickness(new Thickness(-15, -5, 0, -5), new Thickness(-15, 0, 30, 0));
            despeckleSlider.MaximumTrackColor = (Color)FindResource("HeaderGrey");
            settingsGrid.Children.Add(despeckleSlider);

            var fillTypeLabel = new Label {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("HeaderGrey"),
                Text = Translate("FillType")
            };
            Grid.SetRow(fillTypeLabel, 2);
            Grid.SetColumn(fillTypeLabel, 1);
            settingsGrid.Children.Add(fillTypeLabel);

            var fillTypeGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(30) }
                },
                RowDefinitions = { new RowDefinition { Height = new GridLength(30) } },
                ColumnSpacing = 5d,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(fillTypeGrid, 3);
            Grid.SetColumn(fillTypeGrid, 1);

            UseImageBackgroundButton = new ImageButton();
            Grid.SetColumn(UseImageBackgroundButton, 0);
            UseImageBackgroundButton.Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "Image_Fill.png" }).ProvideValue(null);
            UseImageBackgroundButton.Clicked += UseImageBackgroundButton_Clicked;
            fillTypeGrid.Children.Add(UseImageBackgroundButton);

            FillColorButton = new Button {
                CornerRadius = 5,
                BorderWidth = 2d,
                BorderColor = Color.Gray
            };
            Grid.SetColumn(FillColorButton, 1);
            FillColorButton.SetBinding(VisualElement.BackgroundColorProperty, "TraceFillColor");
            FillColorButton.Clicked += FillColorButton_Clicked;
            FillColorButton.SetBinding(Button.CommandProperty, "ShowFillColorPopupCommand");
            fillTypeGrid.Children.Add(FillColorButton);

            settingsGrid.Children.Add(fillTypeGrid);
            contentGrid.Children.Add(settingsGrid);

            var previewButton = new Button { AutomationId = "SkipButton" };
            Grid.SetRow(previewButton, 3);
            previewButton.Text = Translate("Preview");
            previewButton.Style = (Style)FindResource("RoundedButtonStyle");
            previewButton.Clicked += AddTraceButton;
            previewButton.VerticalOptions = LayoutOptions.EndAndExpand;
            previewButton.Margin = new Thickness(0d, 10d, 0d, 30d);
            contentGrid.Children.Add(previewButton);

            rootGrid.Children.Add(contentGrid);

            var popupOverlay = new StackLayout {
                BackgroundColor = new Color(0d, 0d, 0d, 0.8666666746139526)
            };
            popupOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsFillColorPopupVisible");
            popupOverlay.Margin = OnIdiomThickness(new Thickness(-16, 0, -16, -60), new Thickness(-50, 0));
            var outsideTap = new TapGestureRecognizer();
            outsideTap.Tapped += OnTappedOutsidePopup;
            popupOverlay.GestureRecognizers.Add(outsideTap);

            ColorPickerFrame = new Frame {
                CornerRadius = 20f,
                Padding = new Thickness(0d),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            ColorPickerFrame.Style = (Style)FindResource("PopupListFrameStyle");
            var insideTap = new TapGestureRecognizer();
            insideTap.Tapped += DoNothing;
            ColorPickerFrame.GestureRecognizers.Add(insideTap);

            var pickerStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                WidthRequest = 300d
            };

            var chooseColourLabel = new Label {
                Text = Translate("ChooseColour"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20d,
                Padding = new Thickness(0d, 5d, 0d, 0d),
                TextColor = Color.Black,
                HeightRequest = 40d,
                FontFamily = (string)FindResource("RedHatDisplayBoldFontFamily")
            };
            pickerStack.Children.Add(chooseColourLabel);

            pickerStack.Children.Add(new BoxView {
                Color = dividerColor,
                HeightRequest = 2d
            });

            TraceFillColorWheel = new ColorWheel();
            Grid.SetRow(TraceFillColorWheel, 0);
            Grid.SetColumn(TraceFillColorWheel, 0);
            Grid.SetRowSpan(TraceFillColorWheel, 3);
            TraceFillColorWheel.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(15d, 0d, 20d, 0d));
            TraceFillColorWheel.SetValue(ColorWheel.ShowAlphaSliderProperty, true);
            TraceFillColorWheel.SetValue(ColorWheel.ShowLuminositySliderProperty, true);
            TraceFillColorWheel.SetValue(ColorWheel.ShowLuminosityWheelProperty, false);
            TraceFillColorWheel.SetValue(ColorWheel.WheelBackgroundColorProperty, Color.Red);
            TraceFillColorWheel.SetValue(ColorWheel.VerticalProperty, true);
            TraceFillColorWheel.SelectedColorChanged += TraceFillColorChanged;
            pickerStack.Children.Add(TraceFillColorWheel);

            var hexStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0d, 0d, 0d, 5d)
            };

            var hexCaption = new Label {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                Text = "HEX",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(hexCaption, 0);
            Grid.SetColumn(hexCaption, 1);
            hexStack.Children.Add(hexCaption);

            TraceFillHexFrame = new Frame {
                WidthRequest = 100d,
                CornerRadius = 5f,
                HasShadow = false,
                Padding = new Thickness(5d)
            };
            Grid.SetRow(TraceFillHexFrame, 1);
            Grid.SetColumn(TraceFillHexFrame, 1);
            TraceFillHexFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedColor", source: TraceFillColorWheel));

            TraceFillHexLabel = new Label();
            TraceFillHexLabel.SetBinding(Label.TextProperty, "TraceFillColorHEX");
            TraceFillHexLabel.HorizontalOptions = LayoutOptions.Center;
            TraceFillHexLabel.VerticalOptions = LayoutOptions.Center;
            TraceFillHexLabel.HorizontalTextAlignment = TextAlignment.Center;
            TraceFillHexLabel.TextColor = Color.Black;
            TraceFillHexFrame.Content = TraceFillHexLabel;
            hexStack.Children.Add(TraceFillHexFrame);
            pickerStack.Children.Add(hexStack);

            var buttonGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(40) }
                },
                ColumnSpacing = 0d,
                RowSpacing = 0d
            };

            var topDivider = new BoxView {
                HeightRequest = 1d,
                Color = dividerColor
            };
            Grid.SetRow(topDivider, 0);
            Grid.SetColumnSpan(topDivider, 3);
            buttonGrid.Children.Add(topDivider);

            var selectButton = new Button {
                CornerRadius = 0,
                BackgroundColor = Color.Transparent,
                Text = Translate("Select"),
                TextColor = (Color)FindResource("SilhouetteBlue")
            };
            Grid.SetRow(selectButton, 1);
            Grid.SetColumn(selectButton, 0);
            selectButton.Clicked += Select_Clicked;
            selectButton.SetBinding(Button.CommandProperty, "SelectCommand");
            selectButton.SetBinding(Button.CommandParameterProperty, new Binding("SelectedColor", source: TraceFillColorWheel));
            buttonGrid.Children.Add(selectButton);

            var middleDivider = new BoxView {
                HeightRequest = 1d,
                WidthRequest = 1d,
                Color = dividerColor
            };
            Grid.SetRow(middleDivider, 1);
            Grid.SetColumn(middleDivider, 1);
            buttonGrid.Children.Add(middleDivider);

            var cancelButton = new Button {
                CornerRadius = 0,
                BackgroundColor = Color.Transparent,
                Text = Translate("Cancel"),
                FontFamily = (string)FindResource("RedHatDisplayBoldFontFamily"),
                TextColor = (Color)FindResource("SilhouetteBlue")
            };
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 2);
            cancelButton.Clicked += Cancel_Clicked;
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            buttonGrid.Children.Add(cancelButton);

            pickerStack.Children.Add(buttonGrid);
            ColorPickerFrame.Content = pickerStack;
            popupOverlay.Children.Add(ColorPickerFrame);
            rootGrid.Children.Add(popupOverlay);

            Content = rootGrid;
        }

        /// <summary>
        /// The page's resources come first. A key missing from both throws from the application
        /// dictionary, and a wrong type throws at the caller's cast.
        /// </summary>
        private object FindResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key) =>
            (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        private static Thickness OnIdiomThickness(Thickness phone, Thickness tablet) =>
            new OnIdiom<Thickness> { Phone = phone, Tablet = tablet };

        private static Thickness PlatformLabelMargin() =>
            Device.RuntimePlatform == Device.iOS ? new Thickness(-10, 0, 0, 0) : new Thickness(0);
    }
}
