/*
 * Applies one of nine per-pixel colour effects to a rectangle of a 32-bit image held in unmanaged
 * memory. applyShaderEffect clips the rectangle, runs the chosen effect into a scratch bitmap and
 * then copies the results back. Each effect unpacks the source pixel into 0..1 channels by byte
 * position and transforms the three low bytes. It multiplies the top-byte alpha by the top byte of
 * a global colour, so 128 roughly halves it, and repacks with vec4toInt, which keeps the lowest
 * byte lowest. Byte parameters are scaled to 0..1, or to pixel offsets for Blur and Sketch, whose
 * neighbour reads are limited by EdgeDistance.
 */
using System;

namespace DraveBex.Studio3
{
    // home-made vec4 class
    public class vec4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public vec4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static vec4 operator +(vec4 a, vec4 b)
            => new vec4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    }

    public class ShaderEffects
    {
        /// <summary>
        /// Keeps a channel inside a..b, here 0..1, before vec4toInt turns it into a byte.
        /// </summary>
        private static float clamp(float v, float a, float b)
        {
            if (v < a) return a;
            if (v > b) return b;
            return v;
        }

        // Pixels from p to the nearest edge of the image, so that a neighbourhood reaches no further.
        private static uint EdgeDistance(uint p, uint width, uint height)
            => Math.Min(Math.Min(p % width, width - 1 - p % width), Math.Min(p / width, height - 1 - p / width));

        /// <summary>
        /// Packs four 0..1 channels into one value, first argument in the lowest byte and alpha in
        /// the highest. Each channel is scaled by 255 and truncated, not rounded: 0.5 gives 127.5
        /// and becomes 127, while 1.0 gives 255.
        /// </summary>
        private uint vec4toInt(float r, float g, float b, float a)
        {
            uint R = (byte)(r * 255d);
            uint G = (byte)(g * 255d);
            uint B = (byte)(b * 255d);
            uint A = (byte)(a * 255d);
            return R | (G << 8) | (B << 16) | (A << 24);
        }

        /// <summary>
        /// Converts RGB to hue, saturation and value without branching on which channel is largest.
        /// p and q select the larger channels with matching hue offsets from K, and d is the spread
        /// between the largest and smallest channel. The tiny e keeps both divisions finite for
        /// grey pixels, where d is 0, and for black, where q.x is 0.
        /// </summary>
        private vec3 rgb2hsv(vec3 c)
        {
            var K = new vec4(0.0f, -1.0f / 3.0f, 2.0f / 3.0f, -1.0f);
            var p = c.y < c.z ? new vec4(c.z, c.y, K.w, K.z) : new vec4(c.y, c.z, K.x, K.y);
            var q = c.x < p.x ? new vec4(p.x, p.y, p.w, c.x) : new vec4(c.x, p.y, p.z, p.x);
            float d = q.x - Math.Min(q.w, q.y);
            float e = 1.0e-10f;
            return new vec3(Math.Abs(q.z + (q.w - q.y) / (6.0f * d + e)), d / (q.x + e), q.x);
        }

        /// <summary>
        /// Inverse of rgb2hsv: each channel takes a triangle wave of the hue offset by a third of a
        /// turn, clamps it to 0..1, combines it with a vector of ones through mixVec3 by
        /// saturation, and scales it by value.
        /// </summary>
        private vec3 hsv2rgb(vec3 c)
        {
            var K = new vec4(1.0f, 2.0f / 3.0f, 1.0f / 3.0f, 3.0f);
            var p = vec3.absVec3(vec3.fractVec3(new vec3(c.x, c.x, c.x) + new vec3(K.x, K.y, K.z)) * 6.0f - new vec3(K.w, K.w, K.w));
            return new vec3(c.z, c.z, c.z) * vec3.mixVec3(new vec3(K.x, K.x, K.x), vec3.clampVec3(p - new vec3(K.x, K.x, K.x), 0.0f, 1.0f), c.y);
        }

        /// <summary>
        /// Blends each pixel toward a weighted grey by param/255: 0 keeps the colour and 255 gives
        /// every channel the same average. The weights sum to 1, so white stays white at any
        /// setting.
        /// </summary>
        private unsafe uint shaderEffect_Grey(uint* colorMap, uint p, uint width, uint glColor, uint param)
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float g = (float)param / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            var avg = (ioffsb * 0.3f + ioffsg * 0.59f + ioffsr * 0.11f) * g;

            var fr = avg + ioffsb * (1.0f - g);
            var fg = avg + ioffsg * (1.0f - g);
            var fb = avg + ioffsr * (1.0f - g);

            return vec4toInt(fr, fg, fb, ioffsa);
        }

        /// <summary>
        /// Applies brightness, saturation and contrast in that order, each parameter scaled by
        /// 2/255, so 128 is about 1.0 and leaves the pixel nearly unchanged. Brightness multiplies
        /// the channels, saturation blends from their weighted grey i, and contrast blends from
        /// mid-grey 0.5. Factors above 1 push past the original, and the final clamp keeps results
        /// in 0..1.
        /// </summary>
        public unsafe uint shaderEffect_Contrast(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint bright,
            uint sat,
            uint cont
            )
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float bg = (float)bright / 255.0f;
            float sg = (float)sat / 255.0f;
            float cg = (float)cont / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            var _b = ioffsb * bg * 2.0f;
            var _g = ioffsg * bg * 2.0f;
            var _r = ioffsr * bg * 2.0f;

            var i = _b * 0.2125f + _g * 0.7154f + _r * 0.0721f;
            // With sat 0, s is 0 and every channel becomes i; with sat 255, s is 2 and each
            // channel ends twice as far from i as before.
            var s = sg * 2.0f;
            var iS = 1.0f - s;

            var fr = i * iS + _b * s;
            var fg = i * iS + _g * s;
            var fb = i * iS + _r * s;

            s = cg * 2.0f;
            iS = 1.0f - s;
            var gr = 0.5f * iS + fr * s;
            var gg = 0.5f * iS + fg * s;
            var gb = 0.5f * iS + fb * s;

            return vec4toInt(clamp(gr, 0, 1), clamp(gg, 0, 1), clamp(gb, 0, 1), ioffsa);
        }

        /// <summary>
        /// Raises each colour channel to the power 0.5/g, where g rises five times faster above the
        /// middle of the range. gam 128 gives an exponent near 0.98, about unchanged, while gam 255
        /// gives g = 3 and an exponent of 1/6, which lifts dark tones strongly. gam 64 gives about
        /// 2, which darkens.
        /// </summary>
        public unsafe uint shaderEffect_Gamma(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint gam
            )
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float gf = (float)gam / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            float g = gf;
            if (gf > 0.5f) g = 0.5f + (gf - 0.5f) * 5.0f;
            // With gam 0 the divisor is 0 and the exponent becomes infinite, which sends any
            // channel below 1 to 0.
            g = 0.5f / g;

            return vec4toInt((float)Math.Pow(ioffsb, g), (float)Math.Pow(ioffsg, g), (float)Math.Pow(ioffsr, g), ioffsa);
        }

        /// <summary>
        /// Blends each colour channel between itself and one minus itself by inv/255. 0 keeps the
        /// pixel, 255 fully inverts it, and 128 leaves every channel near 0.5.
        /// </summary>
        public unsafe uint shaderEffect_Invert(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint inv)
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float i = (float)inv / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            float ioffsa = ((colcur >> 24) & 255) / 255.0f;
            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            ioffsa *= als;

            float cr = (1 - ioffsb) * i;
            float cg = (1 - ioffsg) * i;
            float cb = (1 - ioffsr) * i;

            float onemn = 1.0f - i;
            float dr = ioffsb * (onemn);
            float dg = ioffsg * (onemn);
            float db = ioffsr * (onemn);

            return vec4toInt(cr + dr, cg + dg, cb + db, ioffsa);
        }

        /// <summary>
        /// Mixes the pixel with a sepia-weighted version by amount/255; all three weighted sums are
        /// taken from the unchanged channels before any of them is overwritten.
        /// </summary>
        public unsafe uint shaderEffect_Sepia(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint amount
            )
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float amn = (float)amount / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            float tr = ioffsb * 0.393f + ioffsg * 0.769f + ioffsr * 0.189f;
            float tg = ioffsb * 0.349f + ioffsg * 0.686f + ioffsr * 0.168f;
            float tb = ioffsb * 0.272f + ioffsg * 0.534f + ioffsr * 0.131f;

            ioffsb = ioffsb * (1 - amn) + tr * amn;
            ioffsg = ioffsg * (1 - amn) + tg * amn;
            ioffsr = ioffsr * (1 - amn) + tb * amn;

            // The weights of each sum add up above 1, so bright pixels overshoot: white at full
            // amount gives 1.351 in the first channel before clamping.
            ioffsb = clamp(ioffsb, 0, 1);
            ioffsg = clamp(ioffsg, 0, 1);
            ioffsr = clamp(ioffsr, 0, 1);

            return vec4toInt(ioffsb, ioffsg, ioffsr, ioffsa);
        }

        /// <summary>
        /// Multiplies each colour channel by its own parameter times 2/255, so 128 keeps the
        /// channel, 0 removes it and 255 doubles it before the clamp. The red parameter scales the
        /// lowest byte.
        /// </summary>
        public unsafe uint shaderEffect_Tint(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint red,
            uint grn,
            uint blu
            )
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float redP = (float)red / 255.0f;
            float grnP = (float)grn / 255.0f;
            float bluP = (float)blu / 255.0f;

            float ioffsr;
            float ioffsg;
            float ioffsb;

            ioffsb = (colcur & 255) / 255.0f;
            ioffsg = ((colcur >> 8) & 255) / 255.0f;
            ioffsr = ((colcur >> 16) & 255) / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            float r = clamp(ioffsb * redP * 2.0f, 0, 1);
            float g = clamp(ioffsg * grnP * 2.0f, 0, 1);
            float b = clamp(ioffsr * bluP * 2.0f, 0, 1);

            return vec4toInt(r, g, b, ioffsa);
        }

        /// <summary>
        /// Rotates hue by h/255 of a full turn while keeping saturation and value, so h 128 moves a
        /// colour close to its opposite hue.
        /// </summary>
        public unsafe uint shaderEffect_Colorize(
            uint* colorMap,
            uint p,
            uint width,
            uint glColor,
            uint h
            )
        {
            var colcur = colorMap[p];
            float als = ((glColor >> 24) & 255) / 255.0f;

            float hf = (float)h / 255.0f;

            var ioffsa = (((colcur >> 24) & 255) / 255.0f) * als;

            var rgb = new vec3(((colcur & 255) / 255.0f), ((colcur >> 8) & 255) / 255.0f, ((colcur >> 16) & 255) / 255.0f);

            var hsv = rgb2hsv(rgb);
            hsv.x += hf;
            // Hue from rgb2hsv lies in 0..1 and hf is at most 1 for byte-sized h, so one
            // subtraction brings the sum back into range.
            if (hsv.x > 1) hsv.x -= 1;

            rgb = hsv2rgb(hsv);

            return vec4toInt(rgb.x, rgb.y, rgb.z, ioffsa);
        }

        /// <summary>
        /// Weighted 3x3 blur whose taps are str pixels apart rather than adjacent, so a higher
        /// strength spreads the blur wider at the same cost per pixel.
        /// </summary>
        public unsafe uint shaderEffect_Blur(
            uint* colorMap,
            uint p,
            uint width,
            uint height,
            uint glColor,
            uint strength
            )
        {
            float als = ((glColor >> 24) & 255) / 255.0f;

            // Strength 0..255 maps to an offset of 0..10 pixels; strength 100 gives 3.92, floored
            // to 3.
            uint str = (uint)Math.Floor((float)strength / 25.5f);
            // Limiting the offset to the nearest edge keeps every tap inside the image. Border
            // pixels get offset 0, so all nine taps read the centre and the pixel keeps its
            // colour.
            str = Math.Min(str, EdgeDistance(p, width, height));
            uint ostr = str * width;

            // The weights are 4 for the centre, 2 for each side and 1 for each corner, 16 in
            // total, so dividing by 16 × 255 = 4080 gives a 0..1 channel directly.
            float pr = (((colorMap[p] & 255) * 4) + ((colorMap[p - str] & 255) * 2) + ((colorMap[p + str] & 255) * 2) + ((colorMap[p - ostr] & 255) * 2) + ((colorMap[p + ostr] & 255) * 2) + ((colorMap[p - str - ostr] & 255)) + ((colorMap[p - str + ostr] & 255)) + ((colorMap[p + str - ostr] & 255)) + ((colorMap[p + str + ostr] & 255))) / 4080.0f;
            float pg = ((((colorMap[p] >> 8) & 255) * 4) + (((colorMap[p - str] >> 8) & 255) * 2) + (((colorMap[p + str] >> 8) & 255) * 2) + (((colorMap[p - ostr] >> 8) & 255) * 2) + (((colorMap[p + ostr] >> 8) & 255) * 2) + (((colorMap[p - str - ostr] >> 8) & 255)) + (((colorMap[p - str + ostr] >> 8) & 255)) + (((colorMap[p + str - ostr] >> 8) & 255)) + (((colorMap[p + str + ostr] >> 8) & 255))) / 4080.0f;
            float pb = ((((colorMap[p] >> 16) & 255) * 4) + (((colorMap[p - str] >> 16) & 255) * 2) + (((colorMap[p + str] >> 16) & 255) * 2) + (((colorMap[p - ostr] >> 16) & 255) * 2) + (((colorMap[p + ostr] >> 16) & 255) * 2) + (((colorMap[p - str - ostr] >> 16) & 255)) + (((colorMap[p - str + ostr] >> 16) & 255)) + (((colorMap[p + str - ostr] >> 16) & 255)) + (((colorMap[p + str + ostr] >> 16) & 255))) / 4080.0f;

            var ioffsa = (((colorMap[p] >> 24) & 255) / 255.0f) * als;

            return vec4toInt(pr, pg, pb, ioffsa);
        }

        /// <summary>
        /// Values below th1 become 0 and values above th2 become 1; values in between pass through
        /// unchanged rather than being rescaled.
        /// </summary>
        private float threshold(float th1, float th2, float val)
        {
            if (val < th1) return 0.0f;
            if (val > th2) return 1.0f;
            return val;
        }

        /// <summary>
        /// Mean of the three colour bytes scaled to 0..1, where 765 is 3 × 255.
        /// </summary>
        private float getAvgPixel(uint pix)
        {
            return (float)((pix >> 16 & 255) + (pix >> 8 & 255) + (pix & 255)) / 765;
        }

        /// <summary>
        /// Produces a grey tone from the pixel's brightness and darkens it where brightness differs
        /// strongly across the pixel in four directions.
        /// </summary>
        public unsafe uint shaderEffect_Sketch(
            uint* colorMap,
            uint p,
            uint width,
            uint height,
            uint glColor,
            uint offset,
            uint det,
            uint colint)
        {
            float als = ((glColor >> 24) & 255) / 255.0f;

            // det 255 gives about 20.8, so an average difference of 0.02 already scales to 0.416
            // and passes the 0.4 threshold.
            float dg = (float)det / 12.25f;
            float cg = (float)colint / 255.0f;

            int str = (int)Math.Floor((float)offset / 25.5f);
            // Limited as in Blur so the paired samples stay inside the image. At the border the
            // offset is 0, each pair reads the same pixel, and no edge is found.
            str = (int)Math.Min((uint)str, EdgeDistance(p, width, height));
            int ostr = str * (int)width;

            float iR = (float)((colorMap[p] & 255)) / 255.0f;
            float iG = (float)((colorMap[p] >> 8) & 255) / 255.0f;
            float iB = (float)((colorMap[p] >> 16) & 255) / 255.0f;

            // color
            var invcolint = 1 - cg;
            // colint 0 gives pure white whatever the pixel is; colint 255 gives its weighted
            // brightness.
            var avg = invcolint + ((iR * 0.3f + iG * 0.59f + iB * 0.11f) * cg);

            // dif
            float avgDif = 0;
            // Compares pixels on opposite sides of p horizontally, vertically and along both
            // diagonals, then averages the four differences.
            avgDif += Math.Abs(getAvgPixel(colorMap[p - str]) - getAvgPixel(colorMap[p + str]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p - ostr]) - getAvgPixel(colorMap[p + ostr]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p - str - ostr]) - getAvgPixel(colorMap[p + str + ostr]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p + str - ostr]) - getAvgPixel(colorMap[p - str + ostr]));
            avgDif /= 4;

            var avgDifT = threshold(0.25f, 0.4f, avgDif * dg);

            // A thresholded value of 1 turns the pixel black, 0 keeps the tone, and a value
            // between 0.25 and 0.4 darkens it partly.
            var invavgDifT = 1 - avgDifT;
            var _iR = invavgDifT * avg;
            var _iG = invavgDifT * avg;
            var _iB = invavgDifT * avg;

            var ioffsa = (((colorMap[p] >> 24) & 255) / 255.0f) * als;

            return vec4toInt(_iR, _iG, _iB, ioffsa);
        }

        /// <summary>
        /// Same computation as Sketch but addressed by x and y. The offset is not limited by
        /// EdgeDistance, so the caller must keep x and y at least str pixels from every edge.
        /// </summary>
        public unsafe uint shaderEffect_Sketch2(
            uint* colorMap,
            uint x,
            uint y,
            uint width,
            uint glColor,
            uint offset,
            uint det,
            uint colint)
        {
            var p = x + y * width;
            float als = ((glColor >> 24) & 255) / 255.0f;

            float dg = (float)det / 12.25f;
            float cg = (float)colint / 255.0f;

            int str = (int)Math.Floor((float)offset / 25.5f);
            int ostr = str * (int)width;

            float iR = (float)((colorMap[p] & 255)) / 255.0f;
            float iG = (float)((colorMap[p] >> 8) & 255) / 255.0f;
            float iB = (float)((colorMap[p] >> 16) & 255) / 255.0f;

            // color
            var invcolint = 1 - cg;
            var avg = invcolint + ((iR * 0.3f + iG * 0.59f + iB * 0.11f) * cg);

            // dif
            float avgDif = 0;
            avgDif += Math.Abs(getAvgPixel(colorMap[p - str]) - getAvgPixel(colorMap[p + str]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p - ostr]) - getAvgPixel(colorMap[p + ostr]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p - str - ostr]) - getAvgPixel(colorMap[p + str + ostr]));
            avgDif += Math.Abs(getAvgPixel(colorMap[p + str - ostr]) - getAvgPixel(colorMap[p - str + ostr]));
            avgDif /= 4;

            var avgDifT = threshold(0.25f, 0.4f, avgDif * dg);

            var invavgDifT = 1 - avgDifT;
            var _iR = invavgDifT * avg;
            var _iG = invavgDifT * avg;
            var _iB = invavgDifT * avg;

            var ioffsa = (((colorMap[p] >> 24) & 255) / 255.0f) * als;

            return vec4toInt(_iR, _iG, _iB, ioffsa);
        }

        /// <summary>
        /// Runs effect 0..8 over the rectangle, with parms[0] as the global colour and parms[1..3]
        /// as effect parameters. Results go to a separate buffer first because Blur and Sketch read
        /// neighbouring source pixels, and writing in place would feed already processed pixels
        /// into later neighbours.
        /// </summary>
        public unsafe void applyShaderEffect(
            uint* img,
            uint imgw,
            uint imgh,
            int rect_x,
            int rect_y,
            int rect_w,
            int rect_h,
            int effect,
            uint* parms
            )
        {
            // The scratch buffer matches the whole image, so index y*imgw+x means the same pixel
            // in both. It is disposed when the method returns, so b is valid only during this
            // call.
            using var bitmap = new SkiaSharp.SKBitmap((int)imgw, (int)imgh, SkiaSharp.SKImageInfo.PlatformColorType, SkiaSharp.SKAlphaType.Opaque);
            using var pixels = bitmap.PeekPixels();
            var b = (uint*)pixels.GetPixels().ToPointer();

            var col = *parms;

            // A rectangle starting before the image moves to 0, one starting past its end leaves
            // the image untouched, and width and height are cut to what fits.
            if (rect_x < 0) rect_x = 0;
            else if (rect_x >= imgw) return;
            if (rect_x + rect_w > imgw) {
                rect_w = (int)imgw - rect_x;
            }
            if (rect_y < 0) rect_y = 0;
            else if (rect_y >= imgh) return;
            if (rect_y + rect_h > imgh) {
                rect_h = (int)imgh - rect_y;
            }

            for (uint y = (uint)rect_y; y < rect_y + rect_h - 1; y++)
            {
                for (uint x = (uint)rect_x; x < rect_x + rect_w - 1; x++)
                {
                    var p = y * imgw + x;
                    switch (effect)
                    {
                        case 0: // Grey
                            b[p] = shaderEffect_Grey(img, p, imgw, col, parms[1]);
                            break;
                        case 1: // Contrast
                            b[p] = shaderEffect_Contrast(img, p, imgw, col, parms[1], parms[2], parms[3]);
                            break;
                        case 2: // Gamma
                            b[p] = shaderEffect_Gamma(img, p, imgw, col, parms[1]);
                            break;
                        case 3: // Invert
                            b[p] = shaderEffect_Invert(img, p, imgw, col, parms[1]);
                            break;
                        case 4: // Sepia
                            b[p] = shaderEffect_Sepia(img, p, imgw, col, parms[1]);
                            break;
                        case 5: // Tint
                            b[p] = shaderEffect_Tint(img, p, imgw, col, parms[1], parms[2], parms[3]);
                            break;
                        case 6: // Colorize
                            b[p] = shaderEffect_Colorize(img, p, imgw, col, parms[1]);
                            break;
                        case 7: // Blur
                            b[p] = shaderEffect_Blur(img, p, imgw, imgh, col, parms[1]);
                            break;
                        case 8: // Sketch
                            b[p] = shaderEffect_Sketch(img, p, imgw, imgh, col, parms[1], parms[2], parms[3]);
                            break;
                    }
                }
            }

            // Copies back only the range the first pass wrote, so pixels outside the rectangle
            // keep their values.
            for (uint y = (uint)rect_y; y < rect_y + rect_h - 1; y++)
                for (uint x = (uint)rect_x; x < rect_x + rect_w - 1; x++)
                    img[y * imgw + x] = b[y * imgw + x];
        }
       
    }
}
