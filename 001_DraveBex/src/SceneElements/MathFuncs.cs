using System;
using SkiaSharp;

namespace SceneElements
{
    public static class MathFuncs
    {
        /// <summary>
        /// The signed angle in radians that turns vector b onto vector a (positive clockwise on screen).
        /// </summary>
        public static float GetAngle(SKPoint a, SKPoint b)
        {
            return MathF.Atan2(b.X * a.Y - b.Y * a.X, b.X * a.X + b.Y * a.Y);
        }
    }
}
