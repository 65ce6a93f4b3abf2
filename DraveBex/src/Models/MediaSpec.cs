/*
 * Describes the paper the cutter works on: its size in millimetres, its id strings, and how it is
 * drawn onto a Skia canvas. SetMedia is the single place that sets size, ids and MediaRect; the
 * string and mat-based setters map their input onto it and ignore unknown values. Static helpers
 * build the list of media names and remove the ones a machine or mat type cannot use. Drawing
 * paints the paper, then the optional no-print areas, then the cut border, all using the three
 * paints the instance owns until Dispose.
 */
using System;
using System.Collections.Generic;
using DraveBex.Models.MatActTool;
using SkiaSharp;
using Xamarin.Forms;

namespace DraveBex.Models
{
    public class MediaSpec : IDisposable
    {
        /// <summary>
        /// Inch sizes are turned into millimetres; for example, 12 inches becomes 304.8.
        /// </summary>
        private const float INCH_TO_MM = 25.4f;

        /// <summary>
        /// Width and length in millimetres. MediaRect is the same size placed at the origin, and it
        /// is rebuilt by SetMedia and SetCustomSize.
        /// </summary>
        public SKSize MediaSize { get; private set; }
        public SKRect MediaRect { get; private set; }
        public string Name { get; private set; }
        public MediaType MediaType { get; private set; }
        public ImageSource Image { get; }

        public string MediaSpecID { get; private set; }
        /// <summary>
        /// Draw resets both origins to 0 on every call; no other code shown assigns them.
        /// </summary>
        private float mediaOriginX;

        public float MediaOriginX
        {
            get { return mediaOriginX; }
        }
        private float mediaOriginY;

        public float MediaOriginY
        {
            get { return mediaOriginY; }
        }

        public string MediaID { get; private set; }

        /// <summary>
        /// These paints belong to the instance and are released in Dispose. Draw clones the fill
        /// paint, so its colour change for "no mat" never alters this shared paint.
        /// </summary>
        private readonly SKPaint mediaFillStyle = new SKPaint { Color = new SKColor(0xFF, 0xFF, 0xFF, 0x80), Style = SKPaintStyle.Fill, };
        private readonly SKPaint mediaLineStyle = new SKPaint { Color = new SKColor(0xFF, 0, 0, 0xFF), Style = SKPaintStyle.Stroke, };
        private readonly SKPaint noPrintFillStyle = new SKPaint { Color = new SKColor(80, 80, 80, 128), Style = SKPaintStyle.Fill, };

        /// <summary>
        /// SetMedia runs first because the image name is built from MediaSpecID; for example,
        /// Letter loads "DraveBex.Resources.Images.Media.media_letter.png".
        /// </summary>
        public MediaSpec(MediaType mediaType)
        {
            SetMedia(mediaType);
            Image = ImageSource.FromResource("DraveBex.Resources.Images.Media." + MediaSpecID +".png", typeof(MediaSpec).Assembly);
        }

        /// <summary>
        /// Gets all media types that are currently selectable with the given machine type and
        /// cutting mat type.
        /// </summary>
        /// <param name="machineType">current machine type</param>
        /// <param name="matType">current cutting mat type</param>
        public static List<string> GetMediaTypes(string machineType, string matType = null)
        {
            var mediaTypes = new List<string>();

            // One temporary MediaSpec is made for each MediaType value, so the list follows the
            // enum's declaration order. Each entry is that value's MediaSpecID, and each temporary
            // is disposed to release its paints.
            foreach (MediaType value in Enum.GetValues(typeof(MediaType)))
            {
                var tempMedia = new MediaSpec(value);
                tempMedia.SetMedia(value);
                mediaTypes.Add(tempMedia.Name);
                tempMedia.Dispose();
            }

            if(matType != null)
            {
                return FilterMediaTypes(mediaTypes, machineType, matType);
            }
            else
            {
                return FilterMediaTypes(mediaTypes, machineType);
            }

        }

        /// <summary>
        /// Filters media types based of current machine type and current cutting mat type
        /// </summary>
        /// <param name="mediaTypes"> all media types </param>
        /// <param name="machineType"> current machine type</param>
        /// <param name="matType"> current cutting mat type</param>
        private static List<string> FilterMediaTypes(List<string> mediaTypes, string machineType, string matType = null)
        {
            // Removes names from the given list in place and returns that same list. List.Remove
            // ignores names that are missing, so a name dropped by both the machine switch and the
            // mat switch causes no error. Unknown machine or mat strings leave the list unchanged.
            // Example: a machine case that drops only media_24x24, combined with a 12x12 mat case,
            // ends without 12x24, 15x15, 24x24 and A3.
            switch (machineType)
            {
                case "cutter-curio2":
                    mediaTypes.Remove("media_15x15");
                    mediaTypes.Remove("media_12x24");
                    mediaTypes.Remove("media_24x24");
                    mediaTypes.Remove("media_a3");
                    break;
                case "cutter-portrait2":
                case "cutter-portrait3":
                case "cutter-portrait4":
                    mediaTypes.Remove("media_12x12");
                    mediaTypes.Remove("media_15x15");
                    mediaTypes.Remove("media_12x24");
                    mediaTypes.Remove("media_24x24");
                    mediaTypes.Remove("media_a3");
                    break;
                case "cutter-cameo3":
                case "cutter-cameo4":
                case "cutter-cameo5":
                    mediaTypes.Remove("media_15x15");
                    mediaTypes.Remove("media_24x24");
                    break;
                case "cutter-cameo4plus":
                case "cutter-cameo5plus":
                    mediaTypes.Remove("media_24x24");
                    break;
            }

            if(matType != null)
            {
                switch(matType){
                    // Media check for all machine types but only matters for Curio due to check above
                    // (already removed required media)
                    case "matType_Portrait":
                    case "matType_Portrait4":
                    case "matType_ESPortrait":
                        mediaTypes.Remove("media_12x12");
                        mediaTypes.Remove("media_15x15");
                        mediaTypes.Remove("media_12x24");
                        mediaTypes.Remove("media_24x24");
                        mediaTypes.Remove("media_a3");
                        break;
                    case "matType_Cameo12x12":
                    case "matType_Emboss12x12":
                    case "matType_ES12x12":
                        mediaTypes.Remove("media_12x24");
                        mediaTypes.Remove("media_15x15");
                        mediaTypes.Remove("media_24x24");
                        mediaTypes.Remove("media_a3");
                        break;
                    case "matType_Cameo12x24":
                        mediaTypes.Remove("media_15x15");
                        mediaTypes.Remove("media_24x24");
                        break;
                    case "matType_Cameo15x15":
                        mediaTypes.Remove("media_12x24");
                        mediaTypes.Remove("media_24x24");
                        mediaTypes.Remove("media_a3");
                        break;
                }
            }
            return mediaTypes;
        }
        /// <summary>
        /// Changes only the size and rectangle; the ids, Name and MediaType stay as they were.
        /// SetMedia(Custom) keeps the current MediaSize, so calling it before or after this method
        /// leaves the custom size in place.
        /// </summary>
        public void SetCustomSize(float width, float length)
        {
            MediaSize = new SKSize(width, length);

            MediaRect = new SKRect(0, 0, width, length);
        }

        /// <summary>
        /// Picks the default medium for a mat: letter for no mat and the portrait mats, 12x12 for
        /// the protector and the 12x12 mats, and the matching size for the larger mats. Unknown mat
        /// types leave the current medium as it is.
        /// </summary>
        public void SetMediaAuto(string matType)
        {
            switch (matType)
            {
                case "matType_None":
                case "matType_Portrait":
                case "matType_Portrait4":
                case "matType_ESPortrait":
                    SetMediaFromAuto("media_letter");
                    break;
                case "matType_Protector":
                case "matType_Cameo12x12":
                case "matType_Emboss12x12":
                case "matType_ES12x12":
                    SetMediaFromAuto("media_12x12");
                    break;
                case "matType_Cameo12x24":
                    SetMediaFromAuto("media_12x24");
                    break;
                case "matType_Cameo15x15":
                    SetMediaFromAuto("media_15x15");
                    break;
                case "matType_Cameo24x24":
                    SetMediaFromAuto("media_24x24");
                    break;
            }
        }

        /// <summary>
        /// Only these five ids are handled; any other id leaves the state unchanged.
        /// </summary>
        public void SetMediaFromAuto(string mediaSpecID)
        {
            switch (mediaSpecID)
            {
                case "media_letter":
                    SetMedia(MediaType.Letter);
                    break;
                case "media_12x12":
                    SetMedia(MediaType.p12x12);
                    break;
                case "media_12x24":
                    SetMedia(MediaType.p12x24);
                    break;
                case "media_15x15":
                    SetMedia(MediaType.p15x15);
                    break;
                case "media_24x24":
                    SetMedia(MediaType.p24x24);
                    break;
            }
        }

        /// <summary>
        /// Sets width and length in millimetres together with the two ids. Automatic and
        /// PrinterSetting both use the A4 size, 210 by 297. Custom keeps the previous MediaSize.
        /// After the switch, Name copies MediaSpecID and MediaRect is rebuilt from the size, so all
        /// three stay in step.
        /// </summary>
        public void SetMedia(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Automatic:
                    MediaSize = new SKSize(210f, 297f);
                    MediaSpecID = "media_automatic";
                    // MediaID is "auto:auto" for automatic, printer and the inch-based sizes,
                    // "constant:" plus the size for letter and the A sizes, and "custom" for
                    // Custom.
                    MediaID = "auto:auto";
                    break;
                case MediaType.PrinterSetting:
                    MediaSize = new SKSize(210f, 297f);
                    MediaSpecID = "media_printer";
                    MediaID = "auto:auto";
                    break;
                case MediaType.Letter:
                    MediaSize = new SKSize(215.9f, 279.4f);
                    MediaSpecID = "media_letter";
                    MediaID = "constant:letter";
                    break;
                case MediaType.p12x12:
                    MediaSize = new SKSize(INCH_TO_MM * 12, INCH_TO_MM * 12);
                    MediaSpecID = "media_12x12";
                    MediaID = "auto:auto";
                    break;
                case MediaType.p15x15:
                    // The width is a fixed value, not 15 inches, so this medium is 370.9924 mm
                    // wide by 381 mm long.
                    MediaSize = new SKSize(370.9924f, INCH_TO_MM * 15);
                    MediaSpecID = "media_15x15";
                    MediaID = "auto:auto";
                    break;
                case MediaType.p12x24:
                    MediaSize = new SKSize(INCH_TO_MM * 12, INCH_TO_MM * 24);
                    MediaSpecID = "media_12x24";
                    MediaID = "auto:auto";
                    break;
                case MediaType.p24x24:
                    MediaSize = new SKSize(INCH_TO_MM * 24, INCH_TO_MM * 24);
                    MediaSpecID = "media_24x24";
                    MediaID = "auto:auto";
                    break;
                case MediaType.A3:
                    MediaSize = new SKSize(297f, 420f);
                    MediaSpecID = "media_a3";
                    MediaID = "constant:a3";
                    break;
                case MediaType.A4:
                    MediaSpecID = "media_a4";
                    MediaSize = new SKSize(210f, 297f);
                    MediaID = "constant:a4";
                    break;
                case MediaType.A5:
                    MediaSpecID = "media_a5";
                    MediaSize = new SKSize(148f, 210f);
                    MediaID = "constant:a5";
                    break;
                case MediaType.A6:
                    MediaSpecID = "media_a6";
                    MediaSize = new SKSize(105f, 148f);
                    MediaID = "constant:a6";
                    break;
                case MediaType.Custom:
                    MediaSpecID = "media_custom";
                    MediaID = "custom";
                    break;
            }
            Name = MediaSpecID;
            MediaType = mediaType;
            MediaRect = new SKRect(0, 0, MediaSize.Width, MediaSize.Height);

        }
        /// <summary>
        /// Maps each MediaSpecID string back to its MediaType. A null or unknown id leaves the
        /// current medium unchanged.
        /// </summary>
        public void SetMedia(string mediaSpecID, string machineType = null)
        {
            if (mediaSpecID != null)
            {
                switch (mediaSpecID)
                {
                    case "media_automatic":
                        SetMedia(MediaType.Automatic);
                        break;
                    case "media_printer":
                        SetMedia(MediaType.PrinterSetting);
                        break;
                    case "media_letter":
                        SetMedia(MediaType.Letter);
                        break;
                    case "media_12x12":
                        SetMedia(MediaType.p12x12);
                        break;
                    case "media_15x15":
                        SetMedia(MediaType.p15x15);
                        break;
                    case "media_12x24":
                        SetMedia(MediaType.p12x24);
                        break;
                    case "media_24x24":
                        SetMedia(MediaType.p24x24);
                        break;
                    case "media_a3":
                        SetMedia(MediaType.A3);
                        break;
                    case "media_a4":
                        SetMedia(MediaType.A4);
                        break;
                    case "media_a5":
                        SetMedia(MediaType.A5);
                        break;
                    case "media_a6":
                        SetMedia(MediaType.A6);
                        break;
                    case "media_custom":
                        SetMedia(MediaType.Custom);
                        break;
                }
            }
        }

        /// <summary>
        /// Return media offset based on cutting mat type and media
        /// </summary>
        public SKPoint GetMediaOffset(SKRect cutArea, string matType)
        {
            if (matType == "matType_Cameo24x24")
            {
                return new SKPoint(0, 0);
            }
            else
            {
                return new SKPoint(0, 0);
            }
        }


        /// <summary>
        /// Centres media that is larger than the cut area by shifting it back by half the overflow
        /// on each axis. Example: media 381 wide on a cut area 304.8 wide gives x = -38.1; an axis
        /// that fits gives 0.
        /// </summary>
        private SKPoint CenteredMedia(SKRect cutArea)
        {

            return new SKPoint(MediaSize.Width > cutArea.Width ? -(MediaSize.Width - cutArea.Width) / 2 : 0, MediaSize.Height > cutArea.Height ? -(MediaSize.Height - cutArea.Height) / 2 : 0);
        }

        /// <summary>
        /// Layers are drawn in this order: the paper fill, then the no-print areas when
        /// registration marks are used, then the red cut border on top, so the border stays visible
        /// over the grey blocks.
        /// </summary>
        public void Draw(SKCanvas canvas, CuttingMat mat, bool regMarks)
        {
                mediaOriginX = 0;
                mediaOriginY = 0;

                // Paper
                using (var mediaFillPaint = mediaFillStyle.Clone())
                {
                    if (mat.IsNone)
                    {
                        // With no mat, the paper is opaque white; otherwise it keeps alpha 0x80,
                        // so what lies beneath shows through.
                        mediaFillPaint.Color = new SKColor(0xFF, 0xFF, 0xFF, 0xFF);
                    }
                    var mediaRect = GetMediaRect(mat);
                    canvas.DrawRect(mediaRect, mediaFillPaint);
                }

                if (regMarks)
                {
                    DrawNoPrintAreas(canvas, mat);
                }

                // Cut area borders
                var cutBorder = GetCutBorder(mat, regMarks);
                var offset = GetMediaOffset(GetCutArea(mat), mat.name); // media offset
                cutBorder.Offset(offset);
                canvas.DrawRect(cutBorder, mediaLineStyle);

        }

        /// <summary>
        /// Returns the cut area of the mat, or the media area if there is no mat
        /// </summary>
        /// <param name="mat"></param>
        private SKRect GetCutArea(CuttingMat mat)
        {
            // With no mat, the media itself is the cut area.
            if (!mat.IsNone)
            {
                return mat.cutArea;
            }
            else
            {
                return new SKRect(0, 0, MediaSize.Width, MediaSize.Height);
            }
        }
        /// <summary>
        /// Example: 12x12 media with a zero offset gives the rectangle (0, 0, 304.8, 304.8).
        /// </summary>
        public SKRect GetMediaRect(CuttingMat mat)
        {
            SKRect cutArea = GetCutArea(mat);
            SKPoint offset = GetMediaOffset(cutArea, mat.name);

            return new SKRect(offset.X, offset.Y, offset.X + MediaSize.Width, offset.Y + MediaSize.Height);
        }

        /// <summary>
        /// Fills grey blocks where registration marks need space: a top-left block of
        /// (Left+LineLength) by (Top+LineLength), a matching top-right block, a top strip of height
        /// Top between them, and a bottom-left block whose height is the bottom margin plus
        /// LineLength. Widths come from MediaRect, which matches MediaSize after SetMedia or
        /// SetCustomSize.
        /// </summary>
        public void DrawNoPrintAreas(SKCanvas canvas, CuttingMat mat)
        {
            // A new RegMarkSettings is built on each call, so the margins are read fresh every
            // time.
            RegMarkSettings regMartSettings = new RegMarkSettings();
            SKRect cutArea = GetCutArea((mat));
            SKPoint offset = GetMediaOffset(cutArea, mat.name);
            canvas.DrawRect(new SKRect(offset.X, offset.Y, offset.X + (regMartSettings.Left + regMartSettings.LineLength), offset.Y + regMartSettings.Top + regMartSettings.LineLength), noPrintFillStyle);
            canvas.DrawRect(new SKRect(offset.X + MediaRect.Width - (regMartSettings.Right + regMartSettings.LineLength), offset.Y, offset.X + MediaRect.Width, offset.Y + regMartSettings.Top + regMartSettings.LineLength), noPrintFillStyle);
            canvas.DrawRect(new SKRect(offset.X + regMartSettings.Left + regMartSettings.LineLength, offset.Y, offset.X + MediaRect.Width - (regMartSettings.Right + regMartSettings.LineLength), offset.Y + regMartSettings.Top), noPrintFillStyle);
            canvas.DrawRect(new SKRect(offset.X, offset.Y + MediaRect.Height - regMartSettings.GetBottom(mat.IsNoneAndNotProtector) - regMartSettings.LineLength, offset.X + (regMartSettings.Left + regMartSettings.LineLength), offset.Y + MediaRect.Height), noPrintFillStyle);
        }

        /// <summary>
        /// Get margins (line) of cut area
        /// </summary>
        public SKRect GetCutBorder(CuttingMat mat,  bool hasRegMarks)
        {
            // Insets from the media edges in millimetres. Registration marks use the
            // RegMarkSettings margins. No mat without a protector uses 5 left and right, 1.5 top
            // and 25 bottom; anything else uses 1.5 on all sides. Example: letter with no mat
            // gives (5, 1.5, 210.9, 254.4).
            float leftOffset, topOffset, rightOffset, bottomOffset;
            // The local function assigns all four offsets on every branch, which the final
            // rectangle needs for definite assignment.
            void SetOffset(float left, float top, float right, float bottom)
            {
                leftOffset = left;
                topOffset = top;
                rightOffset = right;
                bottomOffset = bottom;
            }
            if (hasRegMarks)
            {
                var reg = new RegMarkSettings();
                SetOffset(reg.Left, reg.Top, reg.Right, reg.GetBottom(mat.IsNoneAndNotProtector));
            }
            else if (mat.IsNoneAndNotProtector)
            {
                SetOffset(5, 1.5f, 5, 25);
            }
            else
            {
                SetOffset(1.5f, 1.5f, 1.5f, 1.5f);
            }

            return new SKRect(leftOffset, topOffset, MediaRect.Width - rightOffset, MediaRect.Height - bottomOffset);
        }

        /// <summary>
        /// Releases the three paints that Draw and DrawNoPrintAreas use.
        /// </summary>
        public void Dispose()
        {
            mediaFillStyle.Dispose();
            mediaLineStyle.Dispose();
            noPrintFillStyle.Dispose();
        }
    }
}
