/*
 * RegMarkSettings supplies corner insets, line sizes and a bottom margin that depends on a flag,
 * and derives the media area left between the marks. RegMarks.Draw creates default settings,
 * shifts those insets by the media rectangle's origin and an offset, and then paints in black a
 * filled square at the top-left, an L-shaped mark at the top-right and an L-shaped mark at the
 * bottom-left.
 */
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraveBex.Models;

namespace DraveBex.Models
{
    public struct RegMarkSettings
    {
        /// <summary>
        /// Nothing in this struct assigns these fields, so each property below returns its fallback
        /// value.
        /// </summary>
        private float? left;
        private float? right;
        private float? top;
        private float? lineThickness;
        private float? lineLength;
        private float? boxSize;

        public float GetBottom(bool nomat)
        {
            // The bottom margin is the only inset that depends on the flag: 25 when it is true,
            // otherwise 15.
            if (nomat) { return 25; }
            else { return 15; }
        }
        public float Left { get { return this.left ?? 15;} }
        public float Right { get { return this.right ?? 15;} }
        public float Top { get { return this.top ?? 15;} }
        public float LineThickness { get { return this.lineThickness ?? 0.5f;} }
        public float LineLength { get { return this.lineLength ?? 20;} }
        public float BoxSize { get { return this.boxSize ?? 5f;} }

        public float getRegMarkWidth(SKSize mediaRect)
        {
            // For example, a width of 210 gives 210 - 15 - 15 = 180.
            return mediaRect.Width - Left - Right;  
        }
        public float getRegMarkHeight(SKSize mediaRect, bool nomat)
        {
            return mediaRect.Height - Top - GetBottom(nomat);
        }
        public SKSize GetRegMarkSize(SKSize mediaMM, bool nomat)
        {
            return new SKSize(getRegMarkWidth(mediaMM), getRegMarkHeight(mediaMM, nomat));
        }
        /// <summary>
        /// Distances of the marks from the media edges: Left, Top, Right and Bottom.
        /// </summary>
        public SKRect GetOffsets(bool nomat)
        {
            // The SKRect only carries four distances, so Right and Bottom here are margins, not
            // coordinates.
            return new SKRect(Left, Top, Right, GetBottom(nomat));
        }
    }
}

namespace DraveBex.Views.Controls
{
    public class RegMarks
    {
        public RegMarks() { }
        /// <summary>
        /// The offset is added to the left and top insets but subtracted from the right and bottom
        /// ones, so a positive offset moves every mark right and down together; border is passed to
        /// GetBottom.
        /// </summary>
        public void Draw(SKCanvas canvas, SKRect mediaRect, SKPoint offset, bool border)
        {
            RegMarkSettings regMarkSettings = new RegMarkSettings();
            float BoxLeft = regMarkSettings.Left - mediaRect.Left + offset.X;
            float BoxRight = regMarkSettings.Right - mediaRect.Left - offset.X;
            float BoxTop = regMarkSettings.Top - mediaRect.Top + offset.Y;
            float BoxBottom = regMarkSettings.GetBottom(border) - mediaRect.Top - offset.Y;
            float BoxLength = regMarkSettings.LineLength;
            // Half the thickness is added on each side of a line, so every bar is centred on its
            // nominal edge.
            float BoxThickness = regMarkSettings.LineThickness/2;
            float width = mediaRect.Width;
            float height = mediaRect.Height;
            SKPaint paint = new SKPaint() { Color = SKColors.Black };
            
            canvas.DrawRect(new SKRect(BoxLeft - BoxThickness, BoxTop - BoxThickness, BoxLeft + regMarkSettings.BoxSize + BoxThickness, BoxTop + regMarkSettings.BoxSize + BoxThickness), paint);
            // With defaults, a width of 210 and a zero origin and offset, this bar spans x 175 to
            // 195, and the vertical bar meets it at corner (195, 15).
            canvas.DrawRect(new SKRect(width - BoxRight - BoxLength, BoxTop - BoxThickness, width - BoxRight, BoxTop + BoxThickness), paint);
            canvas.DrawRect(new SKRect(width - BoxRight - BoxThickness, BoxTop, width - BoxRight + BoxThickness, BoxTop + BoxLength), paint);
            canvas.DrawRect(new SKRect(BoxLeft - BoxThickness, height - BoxBottom - BoxLength, BoxLeft + BoxThickness, height - BoxBottom), paint);
            canvas.DrawRect(new SKRect(BoxLeft, height - BoxBottom - BoxThickness, BoxLeft + BoxLength, height - BoxBottom + BoxThickness), paint);
            paint.Dispose();
        }
    }
}
