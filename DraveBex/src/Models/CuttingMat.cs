using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace DraveBex.Models
{
    /// <summary>
    /// A cutting mat: its name ("matType_" + MatType), sizes and cut area in mm, and its drawing.
    /// The cut area starts at (0, 0), where the media is placed; the mat reaches beyond it.
    /// </summary>
    public class CuttingMat
    {
        private const float INCH_TO_MM = 25.4f;

        // cut area width, height (inches), border left/right and top/bottom (mm), mat code sent with TG
        private static readonly Dictionary<MatType, (float w, float h, float side, float top, int matCode)> specs = new Dictionary<MatType, (float, float, float, float, int)>
        {
            { MatType.None, (24, 720, 0, 0, 0) },
            { MatType.Protector, (8.5f, 12, 6.35f, 12.7f, 0) },
            { MatType.Portrait, (8, 12, 6.35f, 12.7f, 8) },
            { MatType.Portrait4, (8.5f, 12, 6.35f, 12.7f, 8) },
            { MatType.ESPortrait, (8.5f, 12, 6.35f, 12.7f, 8) },
            { MatType.Cameo12x12, (12, 12, 12.7f, 25.4f, 1) },
            { MatType.ES12x12, (12, 12, 12.7f, 25.4f, 1) },
            { MatType.Emboss12x12, (12, 12, 12.7f, 25.4f, 1) },
            { MatType.Cameo12x24, (12, 24, 12.7f, 25.4f, 2) },
            { MatType.Cameo15x15, (15, 15, 12.7f, 25.4f, 3) },
            { MatType.Cameo24x24, (24, 24, 12.7f, 25.4f, 9) },
        };

        private readonly SKPaint matStyle = new SKPaint { Color = new SKColor(0xA0, 0xA0, 0xA0), Style = SKPaintStyle.Fill };
        private readonly SKPaint cutAreaStyle = new SKPaint { Color = new SKColor(0x40, 0x40, 0x40), Style = SKPaintStyle.Stroke };

        public CuttingMat(MatType matType)
        {
            SetMat(matType);
        }

        public MatType MatType { get; private set; }
        public string Name => "matType_" + MatType;
        public string name => Name;

        /// <summary>No mat (or the Curio protector sheet): the media itself is the cut area.</summary>
        public bool IsNone => MatType == MatType.None || MatType == MatType.Protector;
        public bool IsNoneAndNotProtector => MatType == MatType.None;
        public bool IsElectrostatic => MatType == MatType.ES12x12 || MatType == MatType.ESPortrait;

        /// <summary>The cut area in mm, at the media origin.</summary>
        public SKRect cutArea { get; private set; }
        public int cutterMatCode => specs[MatType].matCode;

        public void SetMat(MatType matType)
        {
            MatType = matType;
            var s = specs[matType];
            cutArea = new SKRect(0, 0, s.w * INCH_TO_MM, s.h * INCH_TO_MM);
        }

        public void SetMatByName(string matName)
        {
            SetMat(NameToType(matName));
        }

        public static IEnumerable<string> GetCuttingMats()
        {
            return Enum.GetValues(typeof(MatType)).Cast<MatType>().Select(m => "matType_" + m);
        }

        public static MatType NameToType(string matName)
        {
            return Enum.TryParse(matName?.Replace("matType_", ""), out MatType m) ? m : MatType.None;
        }

        /// <summary>The whole mat in mm (the cut area plus its borders).</summary>
        public SKRect GetRect()
        {
            var s = specs[MatType];
            return new SKRect(-s.side, -s.top, cutArea.Right + s.side, cutArea.Bottom + s.top);
        }

        /// <summary>The mat, or the media when there is no mat.</summary>
        public SKRect GetMatRect(MediaSpec media)
        {
            return IsNone && media != null ? media.MediaRect : GetRect();
        }

        public SKSize GetSize(MediaSpec media)
        {
            return GetMatRect(media).Size;
        }

        public SKPoint getMediaOffset(MediaSpec media)
        {
            return media.GetMediaOffset(IsNone ? media.MediaRect : cutArea, Name);
        }

        public float GetMaxMediaWidth() => cutArea.Width;
        public float GetMaxMediaHeight() => cutArea.Height;

        public void Draw(SKCanvas canvas, MediaSpec media)
        {
            if (IsNone)
                return;
            canvas.DrawRect(GetRect(), matStyle);
            canvas.DrawRect(cutArea, cutAreaStyle);
        }
    }
}
