/*
 * Runs the arrange page: a SkiaSharp scene canvas (CanvasView) where shapes and text are placed,
 * plus an edit toolbar whose sub-toolbars slide up above it, tap-to-resize and save dialogs, and
 * popups for cutter, mat, media and tray. Canvas touches go first to CanvasView's text handling
 * and then to its arrange handling, and the undo/redo and arrange buttons are re-dimmed from the
 * scene's state afterwards. The view model, MessagingCenter messages and canvas property changes
 * all end in CanvasView.InvalidateSurface to redraw. Sub-toolbars share visibleToolbar and the two
 * cancellation sources, so showing or hiding one supersedes any show or hide still running.
 */
using System;
using System.Threading;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Nito.AsyncEx;

using BRADETO.XamarinFormsUtils.Effects;
using TalnoZo.Path;

using ColorPicker;

using DraveBex.ViewModels;
using DraveBex.Resources;
using DraveBex.ViewModels.Arrange;
using Switch = Xamarin.Forms.Switch;
using DraveBex.Resources.Animations;

using DraveBex.Views.Controls;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrangeView : ContentPage
    {
        /// <summary>
        /// Read from BindingContext in the constructor; handlers below use it without null checks,
        /// except the two colour handlers.
        /// </summary>
        ArrangeViewModel viewModel;
        /// <summary>
        /// Cleared at the end of the first OnAppearing, so the machine chooser popup can open at
        /// most once per page instance.
        /// </summary>
        bool showSelectMachinePopup = true;
        bool showGoogleFontsConsentPopup = true;
        /// <summary>
        /// False until the first OnAppearing; later appearances use it to refresh mirror state and
        /// pictures.
        /// </summary>
        bool isLoaded = false;

        /// <summary>
        /// Unit shown in the tap-resize fields; the canvas sizes are kept unconverted, and
        /// INCH_TO_MM turns inches into the canvas value (1 in = 25.4).
        /// </summary>
        bool isInches = true;
        const float INCH_TO_MM = 25.4f;
        /// <summary>
        /// When true, editing one tap-resize field rewrites the other so the selection keeps its
        /// proportions.
        /// </summary>
        bool tapAspect = true;
        /// <summary>
        /// Selection width (X) and height (Y) as the canvas reported them when tap-resize opened,
        /// in canvas units; it is the base for every aspect-ratio calculation.
        /// </summary>
        SKPoint originalSize;

        /// <summary>
        /// The hide source and the show source are replaced on each canvas touch, so cancelling one
        /// stops the older pending animation without touching the one just started.
        /// </summary>
        CancellationTokenSource srcHideSubToolbar = new CancellationTokenSource();
        CancellationTokenSource srcShowSubToolbar = new CancellationTokenSource();
        /// <summary>
        /// While true, the toolbar buttons that open sub-toolbars or add text return early; a
        /// Released touch sets it back to false.
        /// </summary>
        bool touchingCanvas = false;

        /// <summary>
        /// Set during ShowSubToolbar.
        /// </summary>
        private bool toolbarAnimationInProgress = false;
        /// <summary>
        /// Attached to CanvasContainer while a sub-toolbar is open; its Touched event closes the
        /// toolbar instead of letting the touch edit the scene.
        /// </summary>
        private readonly MultiGestureEffect canvasTouchFilter = new MultiGestureEffect();
        private ImageSource mergeImage;
        /// <summary>
        /// The sub-toolbar currently shown above EditToolbar, or null; ShowSubToolbar and
        /// HideSubToolbar keep it in step with what is on screen.
        /// </summary>
        private Layout visibleToolbar;
        /// <summary>
        /// The edit-toolbar button that opened the visible sub-toolbar; it is faded back to full
        /// opacity when another sub-toolbar replaces the current one.
        /// </summary>
        private View selectedEditToolbarButton;

        public ArrangeView()
        {
            InitializeComponent();

            // The page relies on BindingContext holding an ArrangeViewModel once
            // InitializeComponent returns; the cast throws otherwise. Handlers are attached only
            // after this so they always see a view model.
            viewModel = (ArrangeViewModel)BindingContext;
            viewModel.CanvasDirty += (o, e) => { CanvasView.InvalidateSurface(); };
            CanvasView.PropertyChanged += OnSceneViewPropertyChanged;
            // The hidden DummyEntry takes system keyboard input for text on the canvas; its
            // TextChanged and Completed handlers below forward edits and closes back to
            // CanvasView.
            CanvasView.TextDummy = DummyEntry;
            viewModel.PropertyChanged += ViewModelPropertyChanged;

            canvasTouchFilter.Touched += CanvasTapGestureRecognizer_Touched;

            viewModel.UpdateUndoRedoButtonsState += OnUpdateUndoRedoButtonsState;

            // The canvas needs the machine type for its drawing; the ChoosePopupViewModel message
            // handler updates this flag again when the cutter is chosen there.
            CanvasView.IsCameoProMk2 = viewModel.MachineType == "cutter-cameoProMk2";

            SubscribeToMessages();

            mergeImage = ImageSource.FromResource("DraveBex.Resources.Images.Merge.png");
        }

        private void SubscribeToMessages()
        {
            // MessagingCenter matches subscriptions by sender type as well as message name, so the
            // same "cutterChanged", "MatChanged" and "MediaChanged" messages need one subscription
            // per sending type. A cutter or mat change also re-fits the zoom to the mat width,
            // while media, tray and insert messages only redraw.
            MessagingCenter.Subscribe<ViewModels.Intro.ChoosePopupViewModel>(this, "cutterChanged", (sender) =>
            {
                // Resets mat, media and tray to the new cutter's defaults before redrawing, so the
                // redraw and zoom-fit use the new mat.
                viewModel.SetDefaultMatMediaTray();
                CanvasView.InvalidateSurface();
                CanvasView.ZoomFitMatWidth();
                CanvasView.IsCameoProMk2 = viewModel.MachineType == "cutter-cameoProMk2";
            });
            MessagingCenter.Subscribe<ArrangeViewModel>(this, "cutterChanged", (sender) =>
            {
                viewModel.SetDefaultMatMediaTray();
                CanvasView.InvalidateSurface();
                CanvasView.ZoomFitMatWidth();
            });
            MessagingCenter.Subscribe<ViewModels.BluetoothLE.BluetoothLEViewModel>(this, "cutterChanged", (sender) =>
            {
                viewModel.SetDefaultMatMediaTray();
                CanvasView.InvalidateSurface();
                CanvasView.ZoomFitMatWidth();
            });
            MessagingCenter.Subscribe<ChangeMatPopupView>(this, "MatChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
                CanvasView.ZoomFitMatWidth();
            });
            MessagingCenter.Subscribe<ArrangeViewModel>(this, "MatChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
                CanvasView.ZoomFitMatWidth();
            });
            MessagingCenter.Subscribe<ChangeMediaPopupView>(this, "MediaChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
            });
            MessagingCenter.Subscribe<ArrangeViewModel>(this, "MediaChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
            });
            MessagingCenter.Subscribe<CustomMediaPopupView>(this, "MediaChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
            });
            MessagingCenter.Subscribe<ChangeBedPopupView>(this, "TrayChanged", (sender) =>
            {
                CanvasView.InvalidateSurface();
            });
            MessagingCenter.Subscribe<ArrangeViewModel>(this, "InsertFromDevice", (sender) =>
            {
                CanvasView.InvalidateSurface();
            });
        }

        void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once busy work ends the canvas is redrawn and this handler detaches itself, so later
            // MediaSpec, CuttingMat and IsTrayVisible changes no longer redraw here until
            // OnAppearing attaches it again while files are being merged.
            if (e.PropertyName == "IsBusy")
            {
                if (!viewModel.IsBusy)
                {
                    CanvasView.InvalidateSurface();
                    viewModel.PropertyChanged -= ViewModelPropertyChanged;
                }
            }
            else if (e.PropertyName == "MediaSpec" ||
                e.PropertyName == "CuttingMat" ||
                e.PropertyName == "IsTrayVisible")
            {
                CanvasView.InvalidateSurface();
            }
        }

        void OnUpdateUndoRedoButtonsState(object sender, EventArgs e)
        {
            UpdateUndoRedoButtonsState();
        }

        void FadeIn(Xamarin.Forms.VisualElement element)
        {
            // Opacity is set to 0 before the element becomes visible so it does not flash at full
            // opacity before the 500 ms fade starts.
            element.Opacity = 0;
            element.IsVisible = true;
            element.FadeTo(1, 500, Easing.SinOut);
        }

        void OnSceneViewPropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMatMoving")
            {
                // While the mat is being moved the media and mat size buttons are hidden at once
                // and any fade still running is cancelled; they fade back in when the move ends.
                if (CanvasView.IsMatMoving)
                {
                    MediaSizeButton.IsVisible = false;
                    CuttingMatSizeButton.IsVisible = false;
                    MediaSizeButton.CancelAnimations();
                    CuttingMatSizeButton.CancelAnimations();
                }
                else
                {
                    FadeIn(MediaSizeButton);
                    FadeIn(CuttingMatSizeButton);
                }
            }
            // Opening tap-resize fills the fields from the current selection size. Example in
            // inches: a selection 50.8 wide and 25.4 high shows "2.00" and "1.00", while
            // originalSize keeps 50.8 and 25.4.
            if (e.PropertyName == "IsTapScale")
            {
                float width = CanvasView.IsSelWidth;
                float height = CanvasView.IsSelHeight;
                originalSize = new SKPoint(width, height);
                if (isInches) {
                    width /= INCH_TO_MM;
                    height /= INCH_TO_MM;
                }
                TapWidth.Text = width.ToString("0.00");
                TapHeight.Text = height.ToString("0.00");
                viewModel.TapResize = true;
            }
        }

        async void SKcanvas_Touch(object sender, SKTouchEventArgs e)
        {
            // The canvas text handling sees every touch first and decides whether the arrange
            // handling below runs at all.
            var textTouch = CanvasView.HandleTextTouch(e);
            
            switch (textTouch)
            {
                case SceneView.TextTouchBehaviour.TextTapped:
                    // Tapping text cancels any pending hide and opens the text style toolbar
                    // without the touch filter, so the canvas keeps taking touches while styling.
                    srcHideSubToolbar.Cancel();
                    srcShowSubToolbar = new CancellationTokenSource();
                    ShowSubToolbar(sender, textStyleToolbar, false, srcShowSubToolbar.Token);
                    CanvasView.TouchText(e.Location);
                    viewModel.IsTextStyleEnabled = true;
                    viewModel.TextHit = CanvasView.TextHit;
                    viewModel.UpdateFontThumbnail();
                break;
                case SceneView.TextTouchBehaviour.TextEntered:
                {
                    e.Handled = true;
                    return;
                }
                case SceneView.TextTouchBehaviour.Continue:
                    // Only a press on non-text closes the sub-toolbar and colour pickers and
                    // clears the text selection; moves and releases fall through without closing
                    // anything.
                    if (e.ActionType == SKTouchAction.Pressed)
                    {
                        srcShowSubToolbar.Cancel();
                        srcHideSubToolbar = new CancellationTokenSource();
                        HideSubToolbar(srcHideSubToolbar.Token);
                        viewModel.IsTextStyleEnabled = false;
                        viewModel.TextHit = null;
                        CloseColorPickers();
                    }
                break;
                case SceneView.TextTouchBehaviour.TextExited:
                case SceneView.TextTouchBehaviour.TextCursorMoved:
                case SceneView.TextTouchBehaviour.Handled:
                {
                    // Text editing consumed the touch, so the arrange handling is skipped.
                    e.Handled = true;
                    return;
                }
                case SceneView.TextTouchBehaviour.Abort:
                {
                    // The touch is left unhandled and the arrange handling below is skipped too.
                    e.Handled = false;
                    return;
                }
            }

            SKPoint __pointOnArtBoard;
            // Handles the touch as an arrange gesture; the point written to __pointOnArtBoard is
            // not used here.
            CanvasView.Touch(e, out __pointOnArtBoard, SceneView.TouchType.Arrange);
            // Undo/redo state is refreshed only on release, when a drag or edit has finished and
            // its step is recorded; the arrange buttons are refreshed on every touch.
            if (e.ActionType == SKTouchAction.Released)
            {
                touchingCanvas = false;
                UpdateUndoRedoButtonsState();
            }
            UpdateArrangeButtonsState();
        }

        async void UndoButton_Clicked(object sender, EventArgs e)
        {
            // A shake tells the user nothing is left to undo, a pulse confirms the step; the undo
            // call is made either way.
            if (CanvasView.GetRemainingUndoCount() <= 0)
            {
                ButtonAnimations.ShakeAnimation(sender, e);
            }
            else
            {
                ButtonAnimations.PulseAnimation(sender, e);
            }
            CanvasView.Undo();
            UpdateUndoRedoButtonsState();
            UpdateArrangeButtonsState();
        }

        async void RedoButton_Clicked(object sender, EventArgs e)
        {
            // GetRemainingUndoCount reaching GetUndoRedoCount means the newest step is already
            // applied. Example: 5 recorded steps with 5 remaining means no redo is left and the
            // button shakes.
            if (CanvasView.GetRemainingUndoCount() >= CanvasView.GetUndoRedoCount())
            {
                ButtonAnimations.ShakeAnimation(sender, e);
            }
            else
            {
                ButtonAnimations.PulseAnimation(sender, e);
            }
            CanvasView.Redo();
            UpdateUndoRedoButtonsState();
            UpdateArrangeButtonsState();
        }

        void UpdateUndoRedoButtonsState()
        {
            // 0.4 opacity is the dimmed look used for every button that has nothing to act on;
            // redo is available while the remaining count is below the total.
            UndoButton.Opacity = CanvasView.GetRemainingUndoCount() > 0 ? 1 : 0.4;
            RedoButton.Opacity = CanvasView.GetRemainingUndoCount() < CanvasView.GetUndoRedoCount() ? 1 : 0.4;
        }

        void UpdateArrangeButtonsState()
        {
            if (CanvasView == null) return;
            // Grouping needs at least two selected shapes; ungrouping is dimmed when the scene
            // reports nothing that can be ungrouped.
            GroupButton.Opacity = App.mainscene.Shapes.SelectionCount() >= 2 ? 1 : 0.4;
            UngroupButton.Opacity = App.mainscene.Shapes.NoUngroups() ? 0.4 : 1;
            // A selection counts if either the canvas or the scene's shape list reports one.
            bool elementSelected = CanvasView.IsSomethingSelected || App.mainscene.Shapes.SelectionCount() > 0;
            FlipVButton.Opacity = elementSelected ? 1 : 0.4;
            AlignButton.Opacity = elementSelected ? 1 : 0.4;
            ArrangeObjectButton.Opacity = elementSelected ? 1 : 0.4;
        }

        async void GroupButton_Clicked(object sender, EventArgs e)
        {
            // Group returns false when the selection cannot be grouped; the alert explains why and
            // the toolbar stays open.
            if (!CanvasView.Group())
            {
                ButtonAnimations.ShakeAnimation(sender, e);
                await DisplayAlert(Lang.Group,
                    Lang.GroupMessage, Lang.OK);
            }
            else
            {
                ButtonAnimations.PulseAnimation(sender, e);
                await HideSubToolbar();
                UpdateArrangeButtonsState();
            }
        }

        async void UngroupButton_Clicked(object sender, EventArgs e)
        {
            // Only shakes when there is no group to split, so nothing else changes.
            if (App.mainscene.Shapes.NoUngroups())
            {
                ButtonAnimations.ShakeAnimation(sender, e);
                return;
            }
            ButtonAnimations.PulseAnimation(sender, e);
            CanvasView.Ungroup();
            await HideSubToolbar();
            UpdateArrangeButtonsState();
        }

        async void ShowRegMarks_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
            // When ShowRegMarks returns true the user picks a media size: A4 or Letter replace the
            // media type, Cancel turns the marks off again, and keeping the media size changes
            // nothing.
            if (viewModel.ShowRegMarks())
            {
                var a4Button = Lang.ChangeToA4;
                var letterButton = Lang.ChangetToLetter;
                var cancelButton = Lang.Cancel;
                string action = await DisplayActionSheet(Lang.ChangeMediaSize, cancelButton, null, a4Button, letterButton, Lang.KeepMediaSize);
                if (action == a4Button)
                {
                    viewModel.MediaType = "media_a4";
                    CanvasView.InvalidateSurface();
                }
                else if (action == letterButton)
                {
                    viewModel.MediaType = "media_letter";
                    CanvasView.InvalidateSurface();
                }
                else if (action == cancelButton)
                {
                    viewModel.SetRegMarksOff();
                    CanvasView.InvalidateSurface();
                }
            }
            CanvasView.InvalidateSurface();
            // The button image is chosen from the scene's final ShowRegMarks state, so it matches
            // whatever the action sheet decided.
            ShowRegMarksButton.Source = ImageSource.FromResource($"DraveBex.Resources.Images.PrintAndCut{((App.mainscene.ShowRegMarks) ? "On" : "Off")}.png");
            await HideSubToolbar();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel.IsMergingFiles)
            {
                // Re-attaches the busy-state handler, which detaches itself once IsBusy turns
                // false, so the canvas redraws after merging ends.
                viewModel.PropertyChanged += ViewModelPropertyChanged;
            }

            // Adds padding for the Home Indicators in iPhone X and above.
            Thickness t = On<iOS>().SafeAreaInsets();
            // Only half of the bottom inset is used as padding.
            t.Bottom *= 0.5;
            Padding = t;

            if (!isLoaded)
            {
                isLoaded = true;
            }
            else
            {
                // On returning to the page mirroring is turned off and pictures refreshed before
                // the redraw; the first appearance skips this.
                viewModel.SetMirror(false);
                viewModel.UpdatePictures();
                CanvasView.InvalidateSurface();
            }

            CanvasView.ZoomFitMatWidth();

            // A pending launch from the web is handled before anything else, and in that case the
            // machine chooser is not shown on this appearance.
            if (App.LaunchedFromWeb && !App.HandledLaunchFromWeb)
            {
                await viewModel.HandleDataReceivedFromWeb();
            }
            else if (showSelectMachinePopup && viewModel.MachineType == null)
            {
                await Navigation.ShowPopupAsync(new DraveBex.Views.Intro.ChoosePopupView());
            }

            showSelectMachinePopup = false;
            // Button states are refreshed after a 100 ms delay rather than immediately.
            await System.Threading.Tasks.Task.Delay(100);
            this.UpdateArrangeButtonsState();
            this.UpdateUndoRedoButtonsState();
        }

        private async void ChangeBedButton_Clicked(object sender, EventArgs e)
        {
            await ButtonAnimations.PulseAnimation(sender, e);
            // The popup is shown without awaiting, so the redraw runs while it is open; the
            // popup's own "TrayChanged" message redraws again after a change.
            Navigation.ShowPopup(new ChangeBedPopupView(viewModel));
            CanvasView.InvalidateSurface();
        }

        private async void CuttingMatSizeButton_Clicked(object sender, EventArgs e)
        {
            await ButtonAnimations.PulseAnimation(sender, e);
            Navigation.ShowPopup(new ChangeMatPopupView(viewModel));
            CanvasView.InvalidateSurface();
        }

        private async void MediaSizeButton_Clicked(object sender, EventArgs e)
        {
            await ButtonAnimations.PulseAnimation(sender, e);
            Navigation.ShowPopup(new ChangeMediaPopupView(viewModel));
            CanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Returns true only when both strings are non-empty and parse with the invariant culture,
        /// so the decimal separator must be "." (e.g. "1.5" parses, "1,5" does not). The ref values
        /// are filled only by parsing; on failure they may be left partly written and must not be
        /// used.
        /// </summary>
        private static bool ValidEntries(string widthStr, string heightStr, ref float width, ref float height)
        {
            bool invalid = false;
            // Check for emptyness first
            if (string.IsNullOrEmpty(widthStr) || string.IsNullOrEmpty(heightStr))
                invalid = true;
            // Check no messing with the inputs
            if (!invalid && !float.TryParse(widthStr, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out width))
                invalid = true;
            if (!invalid && !float.TryParse(heightStr, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out height))
                invalid = true;
            return !invalid;
        }

        void OnTapResizedButton(object sender, EventArgs e)
        {
            // Values typed in inches are turned into canvas units before resizing. Example: 2.00
            // in becomes 50.8.
            float width = 0;
            float height = 0;
            if (!ValidEntries(TapWidth.Text, TapHeight.Text, ref width, ref height))
            {
                DisplayAlert(Lang.InvalidEntry, Lang.WidthHeightIsNull, Lang.OK);
                return;
            }
            if (isInches) {
                width *= INCH_TO_MM;
                height *= INCH_TO_MM;
            }
            // tapAspect is passed along so the canvas knows whether the aspect lock is on.
            CanvasView.ResizeSelection(width, height, tapAspect, "in");
            viewModel.TapResize = false;
        }

        void HeightChanged(object sender, TextChangedEventArgs e)
        {
            // Make sure text change event is triggered by us, not by accessing individual shape 
            if (!tapAspect || !TapHeight.IsFocused || string.IsNullOrEmpty(TapHeight.Text) || originalSize.Y == 0)
                return;
            float newWidth = 0;
            float newHeight = 0;
            if (!float.TryParse(TapHeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out newHeight))
                return;
            // Scale is the new height in canvas units over the original height. Example in inches
            // with originalSize (100, 50): typing 1.00 gives 25.4 / 50 = 0.508, width 100 × 0.508
            // = 50.8, shown as "2.00".
            float scale = (isInches ? newHeight*INCH_TO_MM : newHeight) / originalSize.Y;
            newWidth = originalSize.X * scale;
            if (isInches) {
                newWidth /= INCH_TO_MM;
            }
            // Inches show two decimals and millimetres whole numbers, the same formats used
            // everywhere else on this page.
            TapWidth.Text = newWidth.ToString(isInches ? "0.00" : "0");
        }

        void WidthChanged(object sender, TextChangedEventArgs e)
        {
            // Make sure text change event is triggered by us, not by accessing individual shape 
            if (!tapAspect || !TapWidth.IsFocused || string.IsNullOrEmpty(TapWidth.Text) || originalSize.X == 0)
                return;
            float newWidth = 0;
            float newHeight = 0;
            if (!float.TryParse(TapWidth.Text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out newWidth))
                return;
            // Example in millimetres with originalSize (100, 50): typing 40 gives scale 0.4 and
            // height 20, shown as "20".
            float scale = (isInches ? newWidth*INCH_TO_MM : newWidth) / originalSize.X;
            newHeight = originalSize.Y * scale;
            if (isInches) {
                newHeight /= INCH_TO_MM;
            }
            TapHeight.Text = newHeight.ToString(isInches ? "0.00" : "0");
        }

        async void FlipVButton_Clicked(object sender, EventArgs e)
        {
            // if something is selected
            if (App.mainscene.Shapes.SelectionCount() > 0)
            {
                ButtonAnimations.PulseAnimation(sender, e);
                CanvasView.FlipVertically();
                await HideSubToolbar();
            }
            else
            {
                ButtonAnimations.ShakeAnimation(sender, e);
            }
        }

        async void GridSnap_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
            CanvasView.GridSnap = !CanvasView.GridSnap;
            CanvasView.InvalidateSurface();
            await HideSubToolbar();
        }

        /// <summary>
        /// One handler that dismisses every modal state the page owns: tap-resize fields lose
        /// focus, tap scale ends, and custom media, save, save-to-device and save-progress dialogs
        /// close.
        /// </summary>
        private void CancelDialogs(object sender, EventArgs e)
        {
            TapWidth?.Unfocus();
            TapHeight?.Unfocus();
            viewModel.ShowCustomMediaDialog = false;
            CanvasView.IsTapScale = false;
            viewModel.TapResize = false;
            viewModel.SaveDialogIsVisible = false;
            viewModel.SaveToDeviceDialogIsVisible = false;
            viewModel.SaveProgressDialogIsVisible = false;
        }

        /// <summary>
        /// Consumes taps, such as those on a dialog's own frame, so they do nothing.
        /// </summary>
        private void DoNothing(object sender, EventArgs e)
        {
        }

        private void MenuButton_Clicked(object sender, EventArgs e)
        {
            // Opening the flyout needs the main page to be a NavigationPage whose current page is
            // a FlyoutPage; if the current page is another type nothing happens.
            var mainpage = (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage).CurrentPage as Xamarin.Forms.FlyoutPage;
            if (mainpage != null)
            {
                mainpage.IsPresented = true;
            }
        }

        async void ArrangeObject_Clicked(object sender, EventArgs e)
        {
            // if something is selected
            if (App.mainscene.Shapes.SelectionCount() > 0)
            {
                await ButtonAnimations.PulseAnimation(sender, e);
                if (touchingCanvas)
                    return;
                ShowSubToolbar(sender, arrangeObjectToolbar);
            }
            else
            {
                ButtonAnimations.ShakeAnimation(sender, e);
            }
        }

        async void Align_Clicked(object sender, EventArgs e)
        {
            // if something is selected
            if (App.mainscene.Shapes.SelectionCount() > 0)
            {
                await ButtonAnimations.PulseAnimation(sender, e);
                if (touchingCanvas)
                    return;
                ShowSubToolbar(sender, alignToolbar);
            }
            else
            {
                ButtonAnimations.ShakeAnimation(sender, e);
            }
        }

        async void Merge_Clicked(object sender, EventArgs e)
        {
            if (touchingCanvas)
                return;
            // The insert toolbar opens without the touch filter, so the canvas stays usable while
            // it is shown.
            await ShowSubToolbar(sender, insertToolbar, false);
        }

        async void CanvasTapGestureRecognizer_Touched(object sender, TouchedEventArgs e)
        {
            // Undoes what ShowSubToolbar did when it applied the touch filter: the canvas takes
            // touches again and the filter effect is removed, then any open toolbar and colour
            // pickers close.
            CanvasView.InputTransparent = false;
            CanvasContainer.Effects.Clear();
            await HideSubToolbar();
            await CloseColorPickers();
            e.Handled = true;
        }

        async Task ShowSubToolbar(object sender, Layout toolbar, bool useTouchFilter = true, CancellationToken tkn = default)
        {
            // Opening any sub-toolbar hides the mat/media tray and its selector button;
            // HideSubToolbar shows the button again.
            toolbarAnimationInProgress = true;
            viewModel.IsMatMediaTrayVisible = false;
            viewModel.ShowMediaMatSelectorButton = false;

            // Toolbar contents need to be calculated to get its height.
            if (toolbar.Height > 0)
            {
                toolbar.IsVisible = true;
                await animateShowToolbar(toolbar, sender, tkn);
            }
            else
            {
                // Toggle listener to get new height.
                EventHandler onLayoutChanged = null;
                onLayoutChanged = (layoutSender, args) => 
                {
                    animateShowToolbar(toolbar, sender, tkn);
                    toolbar.LayoutChanged -= onLayoutChanged;
                };
                toolbar.LayoutChanged += onLayoutChanged;
                toolbar.IsVisible = true;
            }
            toolbarAnimationInProgress = false;

            Task animateShowToolbar(Layout toolbar, object sender, CancellationToken tkn = default)
            {
                // Showing the toolbar already on screen is a no-op, so repeated taps do not stack
                // animations.
                if (toolbar == visibleToolbar)
                    return Task.CompletedTask;

                selectedEditToolbarButton = (View)sender;
                List<Task> tasks = new List<Task>();

                if (visibleToolbar != null)
                {
                    var prevVisibleToolbar = visibleToolbar;
                    // The previous toolbar fades out and is hidden on the UI thread once the fade
                    // ends, while the newly chosen button fades back to full opacity.
                    tasks.Add(prevVisibleToolbar.FadeTo(0, 250).ContinueWith(t => prevVisibleToolbar.IsVisible = false, TaskScheduler.FromCurrentSynchronizationContext()).WaitAsync(tkn));
                    tasks.Add(selectedEditToolbarButton.FadeTo(1, 250).WaitAsync(tkn));
                }
                // visibleToolbar is switched before the animations finish, so a hide started
                // meanwhile acts on the new toolbar.
                visibleToolbar = toolbar;

                // Filter touch on top level grid only if no visible sheet.
                if (useTouchFilter)
                {
                    // With the filter on, the canvas ignores input and the container's gesture
                    // effect catches touches, ending in CanvasTapGestureRecognizer_Touched.
                    CanvasView.InputTransparent = true;
                    CanvasContainer.Effects.Clear();
                    CanvasContainer.Effects.Add(canvasTouchFilter);
                }

                // EditToolbar and the floating buttons slide up by the toolbar's height and
                // EditToolbar's bounds grow by the same height, so the sub-toolbar has room
                // beneath them. WaitAsync lets the token stop the wait on each 250 ms animation.
                tasks.Add(EditToolbar.TranslateTo(0, -toolbar.Height, 250).WaitAsync(tkn));
                var rect = EditToolbar.Bounds;
                rect.Height += toolbar.Height;
                tasks.Add(EditToolbar.LayoutTo(rect, 250).WaitAsync(tkn));
                tasks.Add(FloatingButtonsContainer.TranslateTo(0, -toolbar.Height, 250).WaitAsync(tkn));
                tasks.Add(toolbar.FadeTo(1, 250).WaitAsync(tkn));
                return Task.WhenAll(tasks);
            }
        }

        async Task HideSubToolbar(CancellationToken tkn = default)
        {
            if (visibleToolbar != null)
            {
                var fadingOutVisibleToolbar = visibleToolbar;
                // Cleared before awaiting, so a new ShowSubToolbar started during the fade-out
                // animates fresh instead of being treated as already visible, and the arrange
                // buttons re-dim at once.
                visibleToolbar = null;
                UpdateArrangeButtonsState();

                await Task.WhenAll(
                    EditToolbar.TranslateTo(0, 0, 250).WaitAsync(tkn),
                    fadingOutVisibleToolbar.FadeTo(0, 250).WaitAsync(tkn),
                    FloatingButtonsContainer.TranslateTo(0, 0, 250).WaitAsync(tkn)
                );
                // -1 drops any height request so the layout sizes EditToolbar on its own again
                // after its bounds were stretched while showing.
                EditToolbar.HeightRequest = -1;
                fadingOutVisibleToolbar.IsVisible = false;
                selectedEditToolbarButton = null;
                viewModel.ShowMediaMatSelectorButton = true;
            }
        }

        void AlignSubmenu_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
            // The button's ClassId names the alignment kind passed to the view model.
            var type = ((ImageButton)sender).ClassId;
            viewModel.AlignSelection(type);
            UpdateUndoRedoButtonsState();
            CanvasView.InvalidateSurface();
        }

        private async void New_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
            // With no shapes there is nothing to save, so the scene resets at once; otherwise the
            // save progress dialog opens, and PopupSave_Clicked resets after saving when
            // save-and-reset was chosen.
            if (App.mainscene.Shapes.Children.Count == 0)
            {
                // Nothing to lose/save, reset immediately.
                ResetScene(sender, e);
                return;
            }
            viewModel.ShowSaveProgressDialogCommand.Execute(this);
        }

        private void ResetScene(object sender, EventArgs e)
        {
            // Besides clearing the scene this hides the save progress dialog and re-dims the
            // buttons, since the new scene has no selection and no history.
            CanvasView.NewScene();
            CanvasView.InvalidateSurface();
            viewModel.SaveProgressDialogIsVisible = false;
            UpdateArrangeButtonsState();
            UpdateUndoRedoButtonsState();
        }

        private async void TextMenu_Clicked(object sender, EventArgs e)
        {
            await ButtonAnimations.PulseAnimation(sender, e);
            // A second tap on the text menu while the add-text toolbar is shown closes it and
            // clears the canvas text selection.
            if (textAddToolbar.IsVisible)
            {
                CanvasView.TextHit = null;
                CanvasView.InvalidateSurface();
                HideSubToolbar();
                return;
            }
            // Text style editing is turned off before the add-text toolbar opens.
            viewModel.IsTextStyleEnabled = false;

            if (touchingCanvas)
                return;
            await ShowSubToolbar(sender, textAddToolbar, false);
        }

        private void FontStrokeColorChanged(object sender, ColorPicker.BaseClasses.ColorPickerEventArgs.ColorChangedEventArgs e)
        {
            if (viewModel == null)
                return;

            viewModel.FontStrokeColor = e.NewColor;
            // The hex label's text colour is picked for contrast: white on dark colours or on
            // colours with alpha 79 or less out of 255, black otherwise. The new colour is then
            // applied to the selected text.
            viewModel.FontStrokeColorHEX = e.NewColor.ToHex();

            if (e.NewColor.IsDarkForTheEye())
                StrokeHexLabel.TextColor = Color.White;
            else if (e.NewColor.GetByteAlpha() <= 79)
                StrokeHexLabel.TextColor = Color.White;
            else
                StrokeHexLabel.TextColor = Color.Black;
            viewModel.SetFontStrokeColor();
        }

        private void FontFillColorChanged(object sender, ColorPicker.BaseClasses.ColorPickerEventArgs.ColorChangedEventArgs e)
        {
            if (viewModel == null)
                return;

            viewModel.FontFillColor = e.NewColor;
            // Same contrast rule as the stroke colour, applied to the fill label.
            viewModel.FontFillColorHEX = e.NewColor.ToHex();

            if (e.NewColor.IsDarkForTheEye())
                FillHexLabel.TextColor = Color.White;
            else if (e.NewColor.GetByteAlpha() <= 79)
                FillHexLabel.TextColor = Color.White;
            else
                FillHexLabel.TextColor = Color.Black;
            viewModel.SetFontFillColor();
        }

        private async Task CloseColorPickers()
        {
            // The two colour wheels fade out one after the other, 300 ms each, with the anchor set
            // to the bottom-right corner first.
            if (StrokeColorWheelToolbar.IsVisible)
            {
                StrokeColorWheelToolbar.AnchorX = 1;
                StrokeColorWheelToolbar.AnchorY = 1;
                await StrokeColorWheelToolbar.FadeTo(0, 300, Easing.SinInOut);
                StrokeColorWheelToolbar.IsVisible = false;
            }
            if (FillColorWheelToolbar.IsVisible)
            {
                FillColorWheelToolbar.AnchorX = 1;
                FillColorWheelToolbar.AnchorY = 1;
                await FillColorWheelToolbar.FadeTo(0, 300, Easing.SinInOut);
                FillColorWheelToolbar.IsVisible = false;
            }
        }

        async void FontStrokeColorButton_Clicked(object sender, EventArgs e)
        {
            // The stroke and fill wheels share space, so the fill wheel is faded out before the
            // stroke wheel fades in; the fill button does the reverse.
            if (FillColorWheelToolbar.IsVisible)
            {
                FillColorWheelToolbar.AnchorX = 1;
                FillColorWheelToolbar.AnchorY = 1;
                await FillColorWheelToolbar.FadeTo(0, 300, Easing.SinInOut);
                FillColorWheelToolbar.IsVisible = false;
            }
            StrokeColorWheelToolbar.IsVisible = true;
            StrokeColorWheelToolbar.AnchorX = 1;
            StrokeColorWheelToolbar.AnchorY = 1;
            await StrokeColorWheelToolbar.FadeTo(1, 300, Easing.SinInOut);
        }

        async void FontFillColorButton_Clicked(object sender, EventArgs e)
        {
            if (StrokeColorWheelToolbar.IsVisible)
            {
                StrokeColorWheelToolbar.AnchorX = 1;
                StrokeColorWheelToolbar.AnchorY = 1;
                await StrokeColorWheelToolbar.FadeTo(0, 300, Easing.SinInOut);
                StrokeColorWheelToolbar.IsVisible = false;
            }
            FillColorWheelToolbar.IsVisible = true;
            FillColorWheelToolbar.AnchorX = 1;
            FillColorWheelToolbar.AnchorY = 1;
            await FillColorWheelToolbar.FadeTo(1, 300, Easing.SinInOut);
        }

        /// <summary>
        /// Pulse feedback only.
        /// </summary>
        void Save_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
        }

        void TraceFromCamera_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
        }

        void SaveToDevice_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
        }

        void OnTappedOutsideSaveDialog(object sender, EventArgs e)
        {
            // Taps outside the dialog shake it instead of closing it, so the dialog is closed only
            // through its own controls.
            if (sender != SaveDialogFrame)
            {
                LayoutAnimations.ShakeAnimation(SaveDialogFrame, e);
            }
        }

        void OnTappedOutsideDownloadDialog(object sender, EventArgs e)
        {
            if (sender != DownloadDialogFrame)
            {
                LayoutAnimations.ShakeAnimation(DownloadDialogFrame, e);
            }
        }

        void OnTappedOutsideSaveProgressDialog(object sender, EventArgs e)
        {
            if (sender != SaveProgressDialogFrame)
            {
                LayoutAnimations.ShakeAnimation(SaveProgressDialogFrame, e);
            }
        }

        async void PopupSave_Clicked(object sender, EventArgs e)
        {
            // The save is awaited before the reset, so the scene is cleared only after the save
            // command finishes; the save-and-reset flag is cleared after every save, so each save
            // starts as a plain save.
            await viewModel.SaveCommand.ExecuteAsync(this);
            if (viewModel.IsSaveAndResetEnabled)
            {
                this.ResetScene(sender, e);
            }
            viewModel.IsSaveAndResetEnabled = false;
        }

        void EnableSaveAndReset(object sender, EventArgs e)
        {
            // Marks the next PopupSave_Clicked as save-and-reset.
            viewModel.IsSaveAndResetEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // While any of these dialogs or the mat/media tray is open, back closes them all and
            // returning true consumes the press, so the page stays open.
            if (viewModel.SaveProgressDialogIsVisible || viewModel.SaveDialogIsVisible || viewModel.SaveToDeviceDialogIsVisible || viewModel.IsMatMediaTrayVisible)
            {
                viewModel.IsMatMediaTrayVisible = false;
                viewModel.ShowMediaMatSelectorButton = true;
                this.CancelDialogs(null, new EventArgs());
                return true;
            }
            return base.OnBackButtonPressed();
        }

        async void ShowMatMediaSelector(object sender, EventArgs e)
        {
            await ButtonAnimations.PulseAnimation(sender, e);
            viewModel.IsMatMediaTrayVisible = true;
            viewModel.ShowMediaMatSelectorButton = false;
        }

        void OnTappedOutsideMediaMatSelector(object sender, EventArgs e)
        {
            // Taps on the floating buttons keep the mat/media tray open; any other tap closes it
            // and shows its selector button again.
            if(sender != FloatingButtonsContainer)
            {
                viewModel.IsMatMediaTrayVisible = false;
                viewModel.ShowMediaMatSelectorButton = true;
            }
        }

        void ReorderShapesForward_Clicked(object sender, EventArgs e)
        {
            // Each reorder step changes the history, so undo/redo state is refreshed after the
            // redraw.
            viewModel.Reorder(SCShapeOrder.Forward);
            CanvasView.InvalidateSurface();
            UpdateUndoRedoButtonsState();
        }

        void ReorderShapesBackward_Clicked(object sender, EventArgs e)
        {
            viewModel.Reorder(SCShapeOrder.Backward);
            CanvasView.InvalidateSurface();
            UpdateUndoRedoButtonsState();
        }

        void ReorderShapesFront_Clicked(object sender, EventArgs e)
        {
            viewModel.Reorder(SCShapeOrder.Front);
            CanvasView.InvalidateSurface();
            UpdateUndoRedoButtonsState();
        }

        void ReorderShapesBack_Clicked(object sender, EventArgs e)
        {
            viewModel.Reorder(SCShapeOrder.Back);
            CanvasView.InvalidateSurface();
            UpdateUndoRedoButtonsState();
        }

        void OnTapAspectButton(object sender, EventArgs e)
        {
            // Relocking the aspect recomputes the height from the current width so the fields
            // match the original proportions again. Example in mm with originalSize (100, 50) and
            // width 80: height becomes 40.
            tapAspect = !tapAspect;
            if (tapAspect)
            {
                LockAspect.Source = ImageSource.FromResource($"DraveBex.Resources.Images.locked.png");
                float width = 0;
                float height = 0;
                if (!ValidEntries(TapWidth.Text, TapHeight.Text, ref width, ref height))
                    return;
                float scale = (isInches ? width*INCH_TO_MM : width) / originalSize.X;
                height = originalSize.Y * scale;
                if (isInches) {
                    height /= INCH_TO_MM;
                }
                TapHeight.Text = height.ToString(isInches ? "0.00" : "0");
            }
            else
            {
                // Unlocking only swaps the icon; the fields keep their values.
                LockAspect.Source = ImageSource.FromResource($"DraveBex.Resources.Images.unlocked.png");
            }
        }

        void OnToggleUnitButton(object sender, EventArgs e)
        {
            // The same marker value is passed to CheckNumberValid and compared afterwards; an
            // empty field returns it unchanged, and that field is then left as it was.
            float width = -0.4962452f;
            float height = -0.4962452f;
            isInches = !isInches;

            string format = "0.00";
            if (isInches)
            {
                // Switching to inches multiplies by 1/25.4, switching to millimetres by 25.4.
                // Example: "2.00" in becomes 50.8 mm, shown as "51" with the whole-number format.
                width = CheckNumberValid(TapWidth.Text, width, 1/INCH_TO_MM);
                height = CheckNumberValid(TapHeight.Text, height, 1/INCH_TO_MM);
                ToggleUnit.Text = Lang.unit_inch;
            }
            else
            {
                width = CheckNumberValid(TapWidth.Text, width, INCH_TO_MM);
                height = CheckNumberValid(TapHeight.Text, height, INCH_TO_MM);
                ToggleUnit.Text = Lang.unit_mm;
                format = "0";
            }

            if (width != -0.4962452f) {
                TapWidth.Text = width.ToString(format);
            }
            if (height != -0.4962452f) {
                TapHeight.Text = height.ToString(format);
            }
        }

        float CheckNumberValid(string txt, float num, float conversion)
        {
            // Empty text returns the passed number as it is; parsed text is converted with the
            // given factor.
            if(!string.IsNullOrEmpty(txt) && float.TryParse(txt, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out num))
            {
                num *= conversion;
            }
            return num;
        }

        // Dummy entry for system virtual keyboard
        void DummyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The difference is null if either text is null and then becomes 0. Example: old "ab",
            // new "abc" gives 1.
            int changeInLength = (e.NewTextValue?.Length - e.OldTextValue?.Length) ?? default;
            // The canvas gets the whole new text, the cursor position and the length change, so it
            // can update the text being edited.
            CanvasView?.TextChanged(e.NewTextValue ?? string.Empty, DummyEntry.CursorPosition, changeInLength);
        }

        // Dummy entry for system virtual keyboard
        void DummyEntry_Completed(object sender, EventArgs e)
        {
            // Make sure to close the keyboard when the action button on the virtual keyboard is pressed.
            CanvasView?.CloseKeyboard();
        }

        void AddText_Clicked(object sender, EventArgs e)
        {
            // New text is placed at the centre of the canvas view, using the view model's current
            // stroke and fill colours.
            if(touchingCanvas)
                return;
            CanvasView.AddTextField("New Text", new SKPoint((float)CanvasView.Width / 2, (float)CanvasView.Height / 2), viewModel.FontStrokeColor.ToSKColor(), viewModel.FontFillColor.ToSKColor());
        }
    }
}
