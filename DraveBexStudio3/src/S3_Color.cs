/*
 * Holds an RGBA colour as four floats, nominally 0 to 1, and converts it to and from a packed
 * 32-bit int, a SkiaSharp SKColor, hex strings and a binary stream. Conversions to bytes scale
 * each component by 255 and truncate. Read fills the existing instance in place, so it is normally
 * called on a fresh object.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    #region Colours

    public class S3_Color
    {
        private float red;
        private float green;
        private float blue;
        private float alpha;

        /// <summary>
        /// All four components stay 0, which is fully transparent black.
        /// </summary>
        public S3_Color() { }
        public S3_Color(float r, float g, float b, float a)
        {
            red = r;
            green = g;
            blue = b;
            alpha = a;
        }
        /// <summary>
        /// Red is the low byte and alpha the high byte; for example, 0x80FF0000 gives red 0, green
        /// 0, blue 1 and alpha 128/255, about 0.502.
        /// </summary>
        public S3_Color(int rgba)
        {
            red = ((rgba & 0xFF) / 255.0f);
            green = (((rgba >> 8) & 0xFF) / 255.0f);
            blue = (((rgba >> 16) & 0xFF) / 255.0f);
            alpha = (((rgba >> 24) & 0xFF) / 255.0f);
        }

        public S3_Color(SkiaSharp.SKColor color)
        {
            FromSKColor(color);
        }

        /// <summary>
        /// Writes four singles in R, G, B, A order, the same order Read consumes them.
        /// </summary>
        public async Task Write(Stream writer)
        {
            await writer.WriteSingle(red);
            await writer.WriteSingle(green);
            await writer.WriteSingle(blue);
            await writer.WriteSingle(alpha);
        }

        /// <summary>
        /// Overwrites this instance's components and returns it, so new S3_Color().Read(s) yields
        /// the loaded colour.
        /// </summary>
        public async Task<S3_Color> Read(Stream reader)
        {
            red = await reader.ReadSingle();
            green = await reader.ReadSingle();
            blue = await reader.ReadSingle();
            alpha = await reader.ReadSingle();

            return this;
        }
        
        public override string ToString()
        {
            return red.ToString() + "," + green.ToString() + "," + blue.ToString() + "," + alpha.ToString();
        }

        public string AsHexRGB()
        {
            // Produces RRGGBB with truncation, not rounding: 0.5 × 255 = 127.5 becomes 7F.
            return ((byte)(red * 255f)).ToString("X2") + ((byte)(green * 255f)).ToString("X2") + ((byte)(blue * 255f)).ToString("X2");
        }

        public string AsHexRGBA()
        {
            return ((byte)(red * 255f)).ToString("X2") + ((byte)(green * 255f)).ToString("X2") + ((byte)(blue * 255f)).ToString("X2") + ((byte)(alpha * 255f)).ToString("X2");
        }

        /// <summary>
        /// Uses the same byte layout as the int constructor, with red in the low byte.
        /// </summary>
        public int As32bit()
        {
            return (byte)(red * 255f) |
                ((byte)(green * 255f) << 8) |
                ((byte)(blue * 255f) << 16) |
                ((byte)(alpha * 255f) << 24);
        }

        public SkiaSharp.SKColor AsSKColor()
        {
            return new SkiaSharp.SKColor((byte)(red * 255), (byte)(green * 255), (byte)(blue * 255), (byte)(alpha * 255));
        }
        public void FromSKColor(SkiaSharp.SKColor color)
        {
            red = (color.Red / 255f);
            green = (color.Green / 255f);
            blue = (color.Blue / 255f);
            alpha = (color.Alpha / 255f);
        }


        /// <summary>
        /// Wraps the four component lines in a "Color" group, which GroupEnd closes.
        /// </summary>
        public void Print()
        {
            S3_Debug.Group("Color");
            S3_Debug.Property("Red", red.ToString());
            S3_Debug.Property("Green", green.ToString());
            S3_Debug.Property("Blue", blue.ToString());
            S3_Debug.Property("Alpha", alpha.ToString());
            S3_Debug.GroupEnd();
        }
    }
    #endregion
}
