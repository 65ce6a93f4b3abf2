/*
 * Tracks a drag-selection rectangle. Start fixes both corners at the touch point, SetDragPoint
 * moves the right-bottom corner, and Finish hides the rectangle.
 */
using SkiaSharp;

namespace DraveBex.ArrangeWidgets
{
    class SelectionRect
    {
		private SKRect rect;

        public bool Visible { get; set; }
        public SKRect Rect { get { return rect; } set { rect = value; } }

		public void SetDragPoint (SKPoint dragPoint)
		{
			rect.Right = dragPoint.X;
			rect.Bottom = dragPoint.Y;
		}

		public void Start (SKPoint touchPoint)
		{
			// A Start call while the rectangle is already visible is ignored, which keeps the
			// original anchor point.
			if (Visible)
				return;

			Visible = true;

			rect.Left = touchPoint.X;
			rect.Top = touchPoint.Y;
			rect.Right = touchPoint.X;
			rect.Bottom = touchPoint.Y;
		}

		public SKRect ValidRect()
		{
			// The edges are swapped in the stored rect itself, so after a drag up or left, Rect
			// also returns the normalised rectangle.
			if (rect.Left > rect.Right)
				(rect.Left, rect.Right) = (rect.Right, rect.Left);

			if (rect.Top > rect.Bottom)
				(rect.Top, rect.Bottom) = (rect.Bottom, rect.Top);

			return rect;
		}

		public SKPoint GetPosition()
        {
			return new SKPoint(rect.MidX, rect.MidY);
        }

		public void Finish ()
		{
			Visible = false;
		}
	}
}
