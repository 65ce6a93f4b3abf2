/*
 * Sets up the auto cross-cut page from its view model. The slider range comes from the canvas
 * media length, and feed length and force start from the view model. Each slider change is rounded
 * to a whole number, stored in the view model, written back so the slider snaps, and followed by a
 * repaint.
 */
using DraveBex.ViewModels.Send;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoCrossCutView : ContentPage
    {
        private readonly AutoCrossCutViewModel viewModel;

        public AutoCrossCutView()
        {
            this.InitializeComponent();

            this.viewModel = (AutoCrossCutViewModel)BindingContext;
            CanvasView.IsCameoProMk2 = viewModel.Cutter.IsCameoProMk2;
            // Maximum is set before Value so the feed length is not clamped to the slider's
            // default maximum.
            this.AutoCrossCutSlider.Maximum = CanvasView.GetMediaLength;
            CanvasView.ZoomFitMediaLength();
            CanvasView.FeedLength = viewModel.FeedLength;
            CanvasView.InvalidateSurface();
            this.AutoCrossCutSlider.Value = viewModel.FeedLength;
            this.AutoCrossCutForce.Value = viewModel.Force;

        }
        private void SKcanvas_Touch(object sender, SKTouchEventArgs e)
        {
        }

        private void AutoCrossCutSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (viewModel != null)
            {
                Slider autoCrossCutSlider = (Slider)sender;
                viewModel.FeedLength = MathF.Round((float)e.NewValue);
                // This snaps the slider, for example from 12.6 to 13. The second event it raises
                // rounds 13 to 13 and changes nothing more.
                autoCrossCutSlider.Value = viewModel.FeedLength;
                CanvasView.FeedLength = viewModel.FeedLength;
                // The view model also receives the unrounded value.
                viewModel.OnAutoCrossCutSliderValueChanged((float)e.NewValue);
                CanvasView.InvalidateSurface();
            }
        }

        private void AutoCrossCutForce_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (viewModel != null)
            {

                Slider autoCrossCutSlider = (Slider)sender;
                viewModel.Force = (int)MathF.Round((float)e.NewValue);
                autoCrossCutSlider.Value = viewModel.Force;
                CanvasView.InvalidateSurface();
            }
        }

    }
}
