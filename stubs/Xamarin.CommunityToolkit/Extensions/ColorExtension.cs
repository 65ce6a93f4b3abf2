// Stand-in for Xamarin.CommunityToolkit.Extensions.ColorExtension: the colour tests the app calls.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ColorExtension
    {
        public static byte GetByteRed(this Color c) => ToByte(c.R * 255);

        public static byte GetByteGreen(this Color c) => ToByte(c.G * 255);

        public static byte GetByteBlue(this Color c) => ToByte(c.B * 255);

        public static byte GetByteAlpha(this Color c) => ToByte(c.A * 255);

        /// <summary>True where the perceived brightness (ITU-R BT.601 weights) is below 186 of 255.</summary>
        public static bool IsDarkForTheEye(this Color c) =>
            c.GetByteRed() * 0.299 + c.GetByteGreen() * 0.587 + c.GetByteBlue() * 0.114 < 186;

        static byte ToByte(double value) => (byte)Math.Round(Math.Max(0, Math.Min(255, value)));
    }
}
