/*
 * Code-behind for a page that draws an image trace on a SkiaSharp canvas and hands each UI event
 * to the CameraTraceViewModel held in the page's BindingContext. When the canvas is resized, its
 * bounds are stored in the view model's CanvasSize and the bitmap is resized. A CurrentBitmapPath
 * change, or a fill-colour choice, invalidates the surface, and the repaint calls Draw with the
 * stored CanvasSize. While the fill-colour popup is open, the navigation bar is hidden; Select,
 * Cancel or a back press bring it back.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraveBex.Resources.Animations;
using DraveBex.ViewModels.CameraTrace;

namespace DraveBex.Views.CameraTrace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraTraceView : ContentPage
    {
        private CameraTraceViewModel viewModel;

        public CameraTraceView()
        {
            InitializeComponent();

            // The view model is read back from the BindingContext that InitializeComponent sets,
            // so this cast must come after that call.
            viewModel = (CameraTraceViewModel)BindingContext;
        }

        private void CanvasSize_SizeChanged(object sender, EventArgs e)
        {
            var b = CameraTraceGraphicsView.Bounds;

            // Uses the left, top, right, bottom constructor, with each double narrowed to float;
            // Bounds is relative to the parent, so Left and Top need not be zero.
            viewModel.CanvasSize = new SkiaSharp.SKRect((float)b.Left,
                                                        (float)b.Top,
                                                        (float)b.Right,
                                                        (float)b.Bottom);

            // Called only after CanvasSize holds the new bounds.
            viewModel.ResizeBitmap();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = (CameraTraceViewModel)BindingContext;
            // Only a CurrentBitmapPath change repaints the canvas; other property changes do not
            // trigger a redraw from here.
            viewModel.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(viewModel.CurrentBitmapPath))
                {
                    CameraTraceGraphicsView.InvalidateSurface();
                }
            };
        }


        void OnPaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            // The canvas size comes from the last SizeChanged, not from the paint event's own
            // surface info.
            viewModel.Draw(e.Surface.Canvas, viewModel.CanvasSize);
        }

        void AddTraceButton(object sender, EventArgs e)
        {
            viewModel.AddTraceToScene();
        }

        void Precision_ValueChangedEvent(Object sender, ValueChangedEventArgs e)
        {
            // Both the precision and despeckle sliders call the same Retrace with no arguments.
            viewModel.Retrace();
        }

        void Despeckle_ValueChangedEvent(Object sender, ValueChangedEventArgs e)
        {
            viewModel.Retrace();
        }

        void OnToggled_Invert(object sender, ToggledEventArgs e)
        {
            viewModel.Invert();
        }

        protected override bool OnBackButtonPressed()
        {
            // With no view model or no open popup, the default back navigation runs; otherwise the
            // press only closes the popup, and returning true consumes it.
            if (viewModel == null || !viewModel.IsFillColorPopupVisible)
            {
                return base.OnBackButtonPressed();
            }

            viewModel.IsFillColorPopupVisible = false;
            NavigationPage.SetHasNavigationBar(this, true);

            return true;
        }

        private void FillColorButton_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);
            // Hides the navigation bar while the colour popup is open; Select, Cancel and a back
            // press show it again.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void UseImageBackgroundButton_Clicked(object sender, EventArgs e)
        {
            ButtonAnimations.PulseAnimation(sender, e);

            viewModel.TraceFillColorEnabled = false;
            // Repaints so the canvas drops the fill colour at once.
            CameraTraceGraphicsView.InvalidateSurface();
        }

        private void OnTappedOutsidePopup(object sender, EventArgs e)
        {
            // A tap outside the popup shakes the picker frame and does not close the popup.
            LayoutAnimations.ShakeAnimation(ColorPickerFrame, e);
        }

        private void Select_Clicked(object sender, EventArgs e)
        {
            viewModel.TraceFillColorEnabled = true;
            CameraTraceGraphicsView.InvalidateSurface();
            NavigationPage.SetHasNavigationBar(this, true);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, true);
        }

        private void TraceFillColorChanged(object sender, ColorPicker.BaseClasses.ColorPickerEventArgs.ColorChangedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.TraceFillColorHEX = e.NewColor.ToHex();

                // Picks a readable label colour. A dark colour with alpha at or below 79 of 255 is
                // mostly see-through, so it gets black text. A dark colour with alpha 200 gets
                // white text, and any light colour gets black text.
                if (e.NewColor.IsDarkForTheEye() && e.NewColor.GetByteAlpha() <= 79)
                {
                    TraceFillHexLabel.TextColor = Color.Black;
                }
                else if (e.NewColor.IsDarkForTheEye())
                {
                    TraceFillHexLabel.TextColor = Color.White;
                }
                else
                {
                    TraceFillHexLabel.TextColor = Color.Black;
                }
            }
        }

        void DoNothing(object sender, EventArgs e)
        {

        }
    }
}
