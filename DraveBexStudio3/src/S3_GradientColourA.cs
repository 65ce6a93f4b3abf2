/*
 * Holds a gradient fill's colours in order and reads and writes them after the fill type byte, as
 * a ubound followed by each S3_Color.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_GradientColour
    {
        public S3_Color colour = new S3_Color();
    }

    /// <summary>
    /// Gradient fill (fill type 2): the colour ubound, then the colours in order.
    /// </summary>
    public class S3_GradientColourA : S3_FillType
    {
        public List<S3_GradientColour> GradientColours { get; } = new List<S3_GradientColour>();

        public S3_GradientColourA() { }

        /// <summary>
        /// Each SKColor becomes one entry, in list order.
        /// </summary>
        public S3_GradientColourA(List<SKColor> colors)
        {
            foreach (var c in colors)
            {
                GradientColours.Add(new S3_GradientColour { colour = new S3_Color(c) });
            }
        }

        public override async Task Read(Stream reader)
        {
            // Cleared first so that reading into a used instance does not append. The loop ends
            // early once CheckLimits(16) fails.
            GradientColours.Clear();
            int ubound = await reader.ReadInt32();
            for (int i = 0; i <= ubound && reader.CheckLimits(16); i++)
            {
                GradientColours.Add(new S3_GradientColour { colour = await new S3_Color().Read(reader) });
            }
        }

        public override async Task Write(Stream writer)
        {
            // Count minus one: a gradient with no colours writes -1, which Read turns into an
            // empty list.
            await writer.WriteInt(GradientColours.Count - 1);
            foreach (var c in GradientColours)
            {
                await c.colour.Write(writer);
            }
        }
    }
}
