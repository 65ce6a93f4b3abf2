// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: with no renderer, InvalidateSurface (and each new
// size) asks for a paint at the main thread's next turn, as the next frame would (the requests before
// it make one paint), into an offscreen SKSurface of the view's size in pixels (the size times the
// display density, unless IgnorePixelScaling) and keeps the picture in LastImage. Touches come in as
// the renderer would send them: through ISKCanvasViewController.OnTouch, only when EnableTouchEvents.
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public interface ISKCanvasViewController : IViewController
    {
        void OnTouch(SKTouchEventArgs e);
    }

    public class SKCanvasView : View, ISKCanvasViewController
    {
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((SKCanvasView)bindable).InvalidateSurface());

        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        bool posted;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool IgnorePixelScaling
        {
            get => (bool)GetValue(IgnorePixelScalingProperty);
            set => SetValue(IgnorePixelScalingProperty, value);
        }

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>The picture of the last paint; null until the view has a size.</summary>
        public SKImage LastImage { get; private set; }

        public void InvalidateSurface()
        {
            if (posted)
                return;
            posted = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                posted = false;
                Paint();
            });
        }

        void Paint()
        {
            double scale = IgnorePixelScaling ? 1 : DeviceDisplay.MainDisplayInfo.Density;
            int width = (int)Math.Ceiling(Width * scale), height = (int)Math.Ceiling(Height * scale);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                LastImage?.Dispose();
                LastImage = surface.Snapshot();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

        void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                OnTouch(e);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
