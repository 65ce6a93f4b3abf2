// Stand-in for SkiaSharp.Views.Forms.SKTouchEventArgs and SKTouchAction: one touch, its finger id,
// what it did and where (in the canvas's pixels, or units with IgnorePixelScaling).
using System;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction
    {
        Pressed = 1,
        Moved = 2,
        Released = 3,
        Cancelled = 4
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }

        public bool InContact { get; }

        public bool Handled { get; set; }
    }
}
