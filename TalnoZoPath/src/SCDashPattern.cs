/*
 * Cuts straight segments into dashes, keeping the dash phase between calls so a polyline fed
 * segment by segment stays continuous. dashOffset holds the length left in the current phase;
 * DashedLine spends each segment's length against it and, whenever it runs out, draws the finished
 * piece if the phase is on and moves to the next pattern entry.
 */
using SkiaSharp;
using System.IO;
using static TalnoZo.File.StreamExtension;

namespace TalnoZo.Path
{
    public class SCDashPattern
    {
        public float dashOffset;
        /// <summary>
        /// Phase index; odd is a gap, so a fresh pattern starts off and dashOffset is the gap
        /// before the first dash.
        /// </summary>
        private int dashPoint = 1;
        private float patternScale = 1;
        public float[] pattern = new float[] { };

        public SCDashPattern()
        {
        }
        public SCDashPattern(float[] pattern, float offset, float scale)
        {
            this.pattern = pattern;
            this.dashOffset = offset;
            this.patternScale = scale;
            this.dashPoint = 1;
        }
        public SCDashPattern(SCDashPattern dash)
        {
            this.pattern = dash.pattern;
            this.dashPoint = dash.dashPoint;
            this.dashOffset = dash.dashOffset;
            this.patternScale = dash.patternScale;
        }

        public void Reset() { dashPoint = 1; }

        private bool On { get { return ((dashPoint % 2) == 1) ? false : true; } }
        private void Next()
        {
            if (pattern.Length > 0)
            {
                // An odd-length pattern runs twice per cycle so its entries swap roles: for
                // [a,b,c], a is on the first time and off the second.
                int cycle = (pattern.Length % 2 == 1) ? pattern.Length * 2 : pattern.Length;
                dashPoint = (dashPoint + 1) % cycle;
                dashOffset += pattern[dashPoint % pattern.Length] * patternScale;
            }
        }
        private static SKPoint LineFrag(SKPoint p, float d) { return new SKPoint(p.X * d, p.Y * d); }

        public void DashedLine(ref SKPath path, SKPoint fromPoint, SKPoint toPoint, float scale)
        {
            // scale stretches the segment's length while patternScale stretches the pattern
            // entries.
            float d = (toPoint - fromPoint).Length * scale;
            dashOffset -= d;
            if (dashOffset < 0)
            {
                SKPoint lastDot = fromPoint;
                while (dashOffset < 0 && pattern.Length > 0)
                {
                    // Fraction of the segment where the phase ended: with d=10 and dashOffset -6,
                    // it ended 4 units in, l=0.4.
                    float l = (d + dashOffset) / d;
                    SKPoint thisDot = fromPoint + LineFrag(toPoint - fromPoint, l);
                    if (On)
                    {
                        path.MoveTo(lastDot);
                        path.LineTo(thisDot);
                    }
                    Next();
                    lastDot = thisDot;
                }
                if (On)
                {
                    path.MoveTo(lastDot);
                    path.LineTo(toPoint);
                }
            }
            else
            {
                if (On)
                {
                    // Within a phase the line just continues; a move is added only when the path
                    // is still empty.
                    if (path.PointCount == 0)
                        path.MoveTo(fromPoint);
                    path.LineTo(toPoint);
                }
            }
        }
    }
}
