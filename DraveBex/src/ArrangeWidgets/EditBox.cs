/*
 * Draws an editing frame around one transformed rectangle and tells which of its corner handles a
 * touch falls on. Draw maps the rectangle's corners through the given matrix into a TouchAreas
 * object. It then draws the outline and four corner icons from that object and marks the box
 * visible. Touch and TouchRect hit-test against the same TouchAreas, so they only give results
 * after Draw has run. Init must come first, since it loads the icons and paints that Draw uses,
 * and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Essentials;

namespace DraveBex.ArrangeWidgets
{
    public class EditBox : IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Init sets this once. Draw does nothing while it is false, and a second Init call is
        /// skipped, so the icons are not added to the dictionary twice.
        /// </summary>
        private bool initialised;
        private readonly Dictionary<string, SKBitmap> icons =
    new Dictionary<string, SKBitmap>();

        /// <summary>
        /// Inside this class only Draw sets this. Touch and TouchRect check it so they do not read
        /// touchAreas before the first Draw has created it.
        /// </summary>
        public bool visible;
        // path under widget
        private SKPaint pathStroke;
        private SKPaint circFill;
        private SKPaint bitmapPaint;
        private TouchAreas touchAreas;

        /// <summary>
        /// This is the minimum length, in mapped canvas pixels, of the top and right edges before
        /// the handles move outside the corners. It is not multiplied by screen density.
        /// </summary>
        private const float touchTinySize = 140;

        public EditBox()
        {
            initialised = false;
        }

        public void Init(Type type, string resourcePath)
        {
            if (!initialised)
            {
                // Icons are keyed by handle name. DrawEditHandles skips any key it cannot find, so
                // a missing icon only hides that handle's picture.
                icons.Add("copy", type.LoadBitmapResource(resourcePath + ".copy.png"));
                icons.Add("delete", type.LoadBitmapResource(resourcePath + ".bin.png"));
                icons.Add("scale", type.LoadBitmapResource(resourcePath + ".scale.png"));
                icons.Add("rotate", type.LoadBitmapResource(resourcePath + ".rotate.png"));
                pathStroke = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.Parse ("#505050"),
                    StrokeWidth = 12,
                };
                circFill = new SKPaint() { Style = SKPaintStyle.Fill, Color = SKColors.White };
                bitmapPaint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High };
                initialised = true;
            }
        }

        public void Draw(SKCanvas? canvas, SKRect rect, SKMatrix matrix, SKPoint offset)
        {
            if (!initialised || canvas == null) return;

            // Handle sizes scale with density. At density 3, bmpsize is 60 pixels and circsize is
            // 36 pixels.
            float density = (float)DeviceDisplay.MainDisplayInfo.Density;
            float bmpsize = 20 * density;
            float circsize = 12 * density;
            // This is rebuilt on every Draw, so hit tests use the geometry of the most recently
            // drawn frame.
            touchAreas = new TouchAreas(matrix, rect, bmpsize, circsize);

            // reset any matrix
            SKMatrix newmatrix = SKMatrix.CreateScaleTranslation(1, 1, offset.X, offset.Y);
            // The corners are already mapped by matrix, so the canvas keeps only a translation by
            // offset at scale 1. Any earlier canvas matrix left in place would transform the
            // corners a second time.
            canvas.SetMatrix(newmatrix);

            // path bounds
            DrawEditBounds(canvas);


            // edit handles
            DrawEditHandles(canvas);

            visible = true;
        }

        private void DrawEditBounds(SKCanvas canvas)
        {
            canvas.DrawPath(touchAreas.path, pathStroke);
        }

        private void DrawEditHandles(SKCanvas canvas)
        {
            SKBitmap tex;

            // Icons are drawn in delete, rotate, scale, copy order. Where rectangles overlap, copy
            // is drawn on top, while Touch reports delete first.
            if (icons.TryGetValue("delete", out tex))
                canvas.DrawBitmap(tex, touchAreas.deleteRect, bitmapPaint);
            if (icons.TryGetValue("rotate", out tex))
                canvas.DrawBitmap(tex, touchAreas.rotateRect, bitmapPaint);
            if (icons.TryGetValue("scale", out tex))
                canvas.DrawBitmap(tex, touchAreas.scaleRect, bitmapPaint);
            if (icons.TryGetValue("copy", out tex))
                canvas.DrawBitmap(tex, touchAreas.copyRect, bitmapPaint);
        }

        /// <summary>
        /// Holds the corner and edge-midpoint positions of the mapped rectangle and the hit
        /// rectangle of each corner handle, all in the pixel space set up in Draw.
        /// </summary>
        private class TouchAreas
        {
            public SKPoint p1, p2, p3, p4;
            public SKPoint stretchTop, stretchRight, stretchBottom, stretchLeft;
            public float circSize = 10, bmpSize = 10;
            public SKRect deleteRect, rotateRect, scaleRect, copyRect;
            public SKPath path;
            public bool toosmall = false;

            private TouchAreas() { }

            public TouchAreas(SKMatrix matrix, SKRect rect, float bmpsize, float circRadius)
            {
                bmpSize = bmpsize;
                circSize = circRadius;

                SetControlPoints(matrix, rect);
                SetTouchPath();

                // The layout depends on the mapped size. For example, a 100 by 300 pixel frame has
                // a top edge shorter than 140, so its handles are placed outside the corners.
                if (TouchAreaTiny(touchTinySize))
                    SetTinyControls(bmpsize);
                else
                    SetNormalControls(bmpsize);
            }

            private bool TouchAreaTiny(float size)
            {
                // p1 to p2 is the mapped top edge and p2 to p3 is the right edge. Because true
                // lengths are measured, a rotated frame is judged by its real side lengths.
                return (p1 - p2).Length < size || (p3 - p2).Length < size;
            }

            private void SetControlPoints(SKMatrix matrix, SKRect rect)
            {
                // touchable as defined by path
                p1 = matrix.MapPoint(rect.Left, rect.Top);
                p2 = matrix.MapPoint(rect.Right, rect.Top);
                p3 = matrix.MapPoint(rect.Right, rect.Bottom);
                p4 = matrix.MapPoint(rect.Left, rect.Bottom);

                // stretch control positions on widget
                stretchTop = new SKPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                stretchRight = new SKPoint((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2);
                stretchBottom = new SKPoint((p3.X + p4.X) / 2, (p3.Y + p4.Y) / 2);
                stretchLeft = new SKPoint((p1.X + p4.X) / 2, (p1.Y + p4.Y) / 2);
            }

            private void SetTinyControls(float bmpsize)
            {
                // Each rectangle is a 2*bmpsize square placed diagonally outside its corner, for
                // example above and to the left of p1 for delete. This keeps the handles from
                // covering a small frame.
                deleteRect = new SKRect(p1.X - bmpsize * 2, p1.Y - bmpsize*2, p1.X, p1.Y);
                rotateRect = new SKRect(p2.X, p2.Y - bmpsize * 2, p2.X + bmpsize * 2, p2.Y);
                scaleRect = new SKRect(p3.X, p3.Y, p3.X + bmpsize*2, p3.Y + bmpsize*2);
                copyRect = new SKRect(p4.X - bmpsize*2, p4.Y, p4.X, p4.Y + bmpsize*2);

                toosmall = true;
            }

            private void SetNormalControls(float bmpsize)
            {
                // Each rectangle is a 2*bmpsize square centred on its corner. With bmpsize 60, the
                // delete square spans 60 pixels either side of p1 in x and y.
                deleteRect = new SKRect(p1.X - bmpsize, p1.Y - bmpsize, p1.X + bmpsize, p1.Y + bmpsize);
                rotateRect = new SKRect(p2.X - bmpsize, p2.Y - bmpsize, p2.X + bmpsize, p2.Y + bmpsize);
                scaleRect = new SKRect(p3.X - bmpsize, p3.Y - bmpsize, p3.X + bmpsize, p3.Y + bmpsize);
                copyRect = new SKRect(p4.X - bmpsize, p4.Y - bmpsize, p4.X + bmpsize, p4.Y + bmpsize);
                toosmall = false;
            }

            private void SetTouchPath()
            {
                // the object path - for translate 
                path = new SKPath();
                path.MoveTo(p1);
                path.LineTo(p2);
                path.LineTo(p3);
                path.LineTo(p4);
                // Returning to p1 outlines all four sides. The same path is used by TouchRect to
                // test whether a touch lands inside the frame.
                path.LineTo(p1);
            }
        }

        private void DrawStretchHandles(SKCanvas canvas)
        {
            // Stretch handles are left out when the frame is tiny, in line with the outside-corner
            // layout used for that case.
            if (touchAreas.toosmall)
                return;

            DrawStretchHandle(canvas, touchAreas.stretchTop);
            DrawStretchHandle(canvas, touchAreas.stretchRight);
            DrawStretchHandle(canvas, touchAreas.stretchLeft);
            DrawStretchHandle(canvas, touchAreas.stretchBottom);
        }

        private void DrawStretchHandle(SKCanvas canvas, SKPoint position)
        {
            // The fill is drawn first and the stroke second, so the outline stays visible over the
            // white disc.
            canvas.DrawCircle(position, touchAreas.circSize, circFill);
            canvas.DrawCircle(position, touchAreas.circSize, pathStroke);
        }

        /// <summary>
        /// Rectangles are tested in delete, rotate, scale, copy order, so a point inside two
        /// overlapping rectangles returns the earlier one.
        /// </summary>
        public TouchHandle Touch(SKPoint touchPointPixel)
        {
            if (!visible)
                return TouchHandle.None;

            if (touchAreas.deleteRect.Contains(touchPointPixel.X, touchPointPixel.Y))
                return TouchHandle.Delete;

            if (touchAreas.rotateRect.Contains(touchPointPixel.X, touchPointPixel.Y))
                return TouchHandle.Rotate;

            if (touchAreas.scaleRect.Contains(touchPointPixel.X, touchPointPixel.Y))
                return TouchHandle.Scale;

            if (touchAreas.copyRect.Contains(touchPointPixel.X, touchPointPixel.Y))
                return TouchHandle.Copy;

            return TouchHandle.None;
        }

        public bool TouchRect(SKPoint touchPointPixel)
        {
            if (!visible)
                return false;

            // This tests the mapped quadrilateral itself, so it follows rotation, unlike the
            // axis-aligned handle rectangles.
            return touchAreas.path.Contains(touchPointPixel.X, touchPointPixel.Y);
        }

        private bool TouchStretchHandle (SKPoint circCentre, SKPoint touchPointPixel)
        {
            // This uses the circle's bounding square, so touches near the square's corners, just
            // outside the circle, also count as hits.
            var rect = new SKRect(circCentre.X - touchAreas.circSize, circCentre.Y - touchAreas.circSize,
                                    circCentre.X + touchAreas.circSize, circCentre.Y + touchAreas.circSize);
            return rect.Contains(touchPointPixel.X, touchPointPixel.Y);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. Paints and icons are released only
            // when disposing is true.
            if (!disposed)
            {
                if (disposing)
                {
                    pathStroke?.Dispose();
                    circFill?.Dispose();
                    bitmapPaint?.Dispose();
                    foreach (var icon in icons.Values)
                        icon?.Dispose();
                    // After clearing, DrawEditHandles finds no icons to draw, but initialised
                    // stays true.
                    icons.Clear();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}
