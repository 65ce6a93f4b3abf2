/*
 * Takes a photo passed in at initialization, scales a copy to fit the canvas, and traces it into
 * an SKPath with SCTracer. The path is traced again whenever the bitmap, the thresholds or the
 * inversion change. Every trace passes the despeckle threshold times five and the precision
 * threshold times the sign held in invert. Draw previews the scaled bitmap centred on the canvas
 * with the path drawn over it. AddTraceToScene traces again at scene size, scales the resulting
 * shape into CutBorderRect and adds it to the main scene as one undo step, then navigates back.
 */
using TalnoZo.Path;
using SkiaSharp;
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using ValdaNex;
using Xamarin.Forms;
using DraveBex.Cloud;

namespace DraveBex.ViewModels.CameraTrace;

public partial class CameraTraceViewModel : ViewModelBase
{
    #region Properties
    public static SKRect CutBorderRect { get; set; }
    private SKBitmap OriginalBitmap { get; set; }
    private SKBitmap ResizedBitmap { get; set; }
    private SCTracer Tracer { get; set; }
    private readonly SKPaint currentPaint;
    [ObservableProperty]
    private SKPath currentBitmapPath;
    [ObservableProperty]
    private int precisionThreshold;
    [ObservableProperty]
    private int despeckleThreshold;
    [ObservableProperty]
    private SKRect canvasSize;
    [ObservableProperty]
    private bool isFillColorPopupVisible;

    [ObservableProperty]
    private Color traceFillColor;

    [ObservableProperty]
    private string traceFillColorHEX;

    [ObservableProperty]
    private bool traceFillColorEnabled;
    
    private string bitmapRef;
    private float scaleFactor;
    /// <summary>
    /// Holds 1 or -1 and sets the sign of the precision value given to the tracer; Invert flips it.
    /// </summary>
    private int invert;
    #endregion
    #region Commands
    [RelayCommand]
    private void ShowFillColorPopup()
    {
        IsFillColorPopupVisible = true;
    }

    [RelayCommand]
    private void Select(Color color)
    {
        TraceFillColor = color;
        IsFillColorPopupVisible = false;
    }

    [RelayCommand]
    private void Cancel()
    {
        IsFillColorPopupVisible = false;
    }
    #endregion
    public CameraTraceViewModel()
    {
        currentPaint = new SKPaint()
        {
            StrokeWidth = 1,
            Color = SKColors.Red,
            Style = SKPaintStyle.Stroke,
            IsAntialias = true
        };
        precisionThreshold = 127;
        despeckleThreshold = 127;
        traceFillColor = Color.Transparent;
        traceFillColorHEX = Color.Transparent.ToHex();
        bitmapRef = "";
        scaleFactor = 1;
        invert = -1;
    }

    public override Task InitializeAsync(object parameter)
    {
        if (parameter is SKBitmap image)
        {
            Tracer = new SCTracer();
            // Both properties point to the same bitmap until ResizeBitmap replaces ResizedBitmap
            // with a scaled copy.
            ResizedBitmap = OriginalBitmap = image;
            // Tracer is created before this call, so ResizeBitmap already produces a trace.
            ResizeBitmap();
            // With the default thresholds this traces with 127 * 5 = 635 and 127 * -1 = -127.
            CurrentBitmapPath = Tracer.TraceAsSKPath(ResizedBitmap, SCTraceAction.TraceColor, despeckleThreshold * 5, PrecisionThreshold * invert);
            // Unique key under which the bitmap is registered as a scene image and referenced by
            // the shape's fill.
            bitmapRef = $"CameraPhoto.png_{Guid.NewGuid()}";
        }
        return base.InitializeAsync(parameter); 
    }
    public void Draw(SKCanvas canvas, SKRect canvasRect)
    {
        canvas.Clear(SKColors.White);
        if(CurrentBitmapPath is not null && ResizedBitmap is not null)
        {
            canvas.Save();

            // Centres the bitmap using integer halves; for example, MidX 200 and width 300 give
            // 200 - 150 - 1 = 49.
            SKMatrix currentMatrix = canvas.TotalMatrix.PreConcat(SKMatrix.CreateTranslation(canvasRect.MidX - (ResizedBitmap.Width / 2) - 1, canvasRect.MidY - (ResizedBitmap.Height / 2)));
            canvas.SetMatrix(currentMatrix);
            
            canvas.DrawBitmap(ResizedBitmap, 0, 0);

            using (var washPaint = new SKPaint(){Color = (SKColor)0x80FFFFFF, Style = SKPaintStyle.Fill})
            {
                // The rectangle matches the bitmap exactly because drawing now starts at the
                // translated origin.
                canvas.DrawRect(new SKRect(0, 0, ResizedBitmap.Width, ResizedBitmap.Height), washPaint);
            }

            if(!traceFillColorEnabled)
            {
                canvas.Save();
                // In outline mode the bitmap is drawn a second time, clipped to the path, so the
                // traced area shows the unwashed pixels.
                canvas.ClipPath(CurrentBitmapPath, SKClipOperation.Intersect);
                canvas.DrawBitmap(ResizedBitmap, 0, 0);
                canvas.Restore();
                currentPaint.Color = SKColors.Red;
            }
            else
            {
                // Xamarin.Forms colour channels run from 0 to 1 and are scaled to bytes; alpha is
                // dropped, so the fill is opaque.
                currentPaint.Color = new SKColor((byte)(traceFillColor.R*255),
                                                (byte)(traceFillColor.G*255),
                                                (byte)(traceFillColor.B*255));
            }

            currentPaint.Style = traceFillColorEnabled ? SKPaintStyle.Fill : SKPaintStyle.Stroke;
            canvas.DrawPath(CurrentBitmapPath, currentPaint);
            
            canvas.Restore();
        }
    }

    public void AddTraceToScene()
    {
        if(ResizedBitmap is not null && OriginalBitmap is not null)
        {
            // If the original is wider or taller than the cut area, the canvas-sized copy is
            // traced instead.
            var bitmapToAdd = OriginalBitmap.Width > CutBorderRect.Width | OriginalBitmap.Height > CutBorderRect.Height ? ResizedBitmap : OriginalBitmap;
            CurrentBitmapPath = Tracer?.TraceAsSKPath(bitmapToAdd, SCTraceAction.TraceColor, despeckleThreshold * 5, PrecisionThreshold * invert);
            App.mainscene.Shapes.SetSelections(false);
            if(CurrentBitmapPath is not null)
            {
                var scpath = new SCPath(CurrentBitmapPath);
                var shape = traceFillColorEnabled
                                        ? new SCShape(scpath, currentPaint.Color, SKColors.Transparent, 0)
                                        : new SCShape(scpath, SKColors.Transparent, SKColors.Red);
                
                //scale to fit in cutting area
                var scale = shape.Bounds.Width < CutBorderRect.Width && shape.Bounds.Height < CutBorderRect.Height ? .99f : GetScale(CutBorderRect, shape.Bounds) * .99f;
                // A shape smaller than the cut area keeps 0.99 of its size; otherwise, a 600x100
                // shape in a 300x200 area gets min(0.5, 2) * 0.99 = 0.495.
                var scaleMatrix = SKMatrix.CreateScale(scale, scale, 0, 0);
                shape.Transform(scaleMatrix);

                if(!traceFillColorEnabled)
                {
                    var fill = SKMatrix.Identity;
                    // The fill refers to bitmapRef, which is registered in the scene images on the
                    // next line.
                    shape.Paint.SetFillImage(bitmapRef, SKMatrix.Identity, fill);
                    App.mainscene.Images.Add(bitmapRef, SKImage.FromBitmap(bitmapToAdd));
                }
                shape.Selected = true;
                // The undo step runs from here to UndoFinish, so adding and aligning the shape
                // undo together.
                App.mainscene.UndoAddShapes();
                App.mainscene.Shapes.AddChild(shape);
                // All other shapes were deselected above, so only the new, selected shape is
                // centred in the cut area.
                App.mainscene.Shapes.AlignSelection(CutBorderRect, SCShape.SCAlignPosition.Centre);
                App.mainscene.Shapes.AlignSelection(CutBorderRect, SCShape.SCAlignPosition.Middle);
                App.mainscene.UndoFinish();
                NavigationService.GoBackAsync();
            }
        }
    }
    
    public void ResizeBitmap()
    {
        if(OriginalBitmap is not null)
        {
            // The scale may exceed 1; a canvas of 400x300 and a bitmap of 800x400 give min(0.5,
            // 0.75) = 0.5, which resizes the bitmap to 400x200.
            scaleFactor = GetScale(CanvasSize, new SKRect(0, 0, OriginalBitmap.Width, OriginalBitmap.Height));
            var newImageInfo = new SKImageInfo((int)(OriginalBitmap.Width * scaleFactor), (int)(OriginalBitmap.Height * scaleFactor));
            ResizedBitmap = OriginalBitmap.Resize(newImageInfo, SKFilterQuality.High);
            CurrentBitmapPath = Tracer?.TraceAsSKPath(ResizedBitmap, SCTraceAction.TraceColor, despeckleThreshold * 5, PrecisionThreshold * invert);
        }
    }

    /// <summary>
    /// Returns the smaller of the two axis ratios, so the object fits both dimensions and keeps its
    /// aspect ratio.
    /// </summary>
    private float GetScale(SKRect mainSurfaceBounds, SKRect objectBounds)
    {
        var ws = mainSurfaceBounds.Width / objectBounds.Width;
        var hs = mainSurfaceBounds.Height / objectBounds.Height;

        return MathF.Min(ws, hs);
    }

    public void Retrace()
    {
        if(ResizedBitmap is null || Tracer is null)
        {
            return;
        }
        CurrentBitmapPath = Tracer.TraceAsSKPath(ResizedBitmap, SCTraceAction.TraceColor, despeckleThreshold * 5, PrecisionThreshold * invert);
    }

    public void Invert()
    {
        // Negating the sign changes only the precision argument, and the bitmap is then traced
        // again.
        invert = -invert;
        Retrace();
    }
}
