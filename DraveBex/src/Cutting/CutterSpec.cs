/*
 * Describes one cutter model, identified by a fixed ID string, and answers what that model
 * supports. The constructor fixes the carriage-2, tray, auto cross-cut and IPT flags from the ID.
 * The model tests and the mat and media checks match substrings of the name on each call.
 * CreateFromDeviceName maps the name a device reports to an instance, which the other methods then
 * query.
 */
using System;
using DraveBex.Models;
using Xamarin.Forms;

namespace DraveBex.Cutting
{
    public class CutterSpec
    {
        /// <summary>
        /// These IDs double as Name, as part of the image resource path and as the keys of the
        /// switches below. The model tests rely on their substrings, so renaming one can change
        /// several tests.
        /// </summary>
        public const string CutterCameo3 = "cutter-cameo3";
        public const string CutterPortrait2 = "cutter-portrait2";
        public const string CutterPortrait3 = "cutter-portrait3";
        public const string CutterPortrait4 = "cutter-portrait4";
        public const string CutterCameo4 = "cutter-cameo4";
        public const string CutterCameo4plus = "cutter-cameo4plus";
        public const string CutterCameo4pro = "cutter-cameo4pro";
        public const string CutterCameo5 = "cutter-cameo5";
        public const string CutterCameo5plus = "cutter-cameo5plus";
        public const string CutterCurio2 = "cutter-curio2";
        public const string CutterCameoProMk2 = "cutter-cameoProMk2";

        public string Name { get; }
        public ImageSource Image { get; }
        public string CutterSpecID { get; }
        /// <summary>
        /// Substring tests, case-insensitive: IsCameo is true for every cameo ID including
        /// cutter-cameoProMk2, IsCameo4X also for the 4 plus and 4 pro IDs, and IsCameo5X also for
        /// cameo5plus.
        /// </summary>
        public bool IsCameo => Name.Contains("cameo", StringComparison.InvariantCultureIgnoreCase);
        public bool IsCameo3 => Name.Contains("cameo3", StringComparison.InvariantCultureIgnoreCase);
        public bool IsCameo4X => Name.Contains("cameo4", StringComparison.InvariantCultureIgnoreCase);
        public     bool IsCameo4Plus => Name.Contains("cameo4plus", StringComparison.InvariantCultureIgnoreCase);
        public  bool IsCameo4Pro => Name.Contains("cameo4pro", StringComparison.InvariantCultureIgnoreCase);
        public bool IsCameo5X => Name.Contains("cameo5", StringComparison.InvariantCultureIgnoreCase);
        public  bool IsCameo5Plus => Name.Contains("cameo5plus", StringComparison.InvariantCultureIgnoreCase);
        public bool IsCameoProMk2 => Name.Contains("cameoProMk2", StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Likewise IsPortrait covers portrait2, portrait3 and portrait4.
        /// </summary>
        public bool IsPortrait => Name.Contains("portrait", StringComparison.InvariantCultureIgnoreCase);
        public bool IsPortrait2 => Name.Contains("portrait2", StringComparison.InvariantCultureIgnoreCase);
        public bool IsPortrait3 => Name.Contains("portrait3", StringComparison.InvariantCultureIgnoreCase);
        public bool IsPortrait4 => Name.Contains("portrait4", StringComparison.InvariantCultureIgnoreCase);
        public bool IsCurio2 => Name.Contains("curio2", StringComparison.InvariantCultureIgnoreCase);

        private readonly bool isCarriage2Supported;
        public bool IsCarriage2Supported => isCarriage2Supported;

        private readonly bool isTraySupported;
        public bool IsTraySupported => isTraySupported;

        private readonly bool isAutoCrossCutSupported;
        public bool IsAutoCrossCutSupported => isAutoCrossCutSupported;

        private readonly bool isIPTSupported;
        public bool IsIPTSupported => isIPTSupported;

        /// <summary>
        /// An ID that matches no constant still builds a spec, with all four flags falling to their
        /// default of false.
        /// </summary>
        public CutterSpec(string id)
        {
            CutterSpecID = id;
            Name = id;
            // The image comes from an embedded resource named after the ID, for example
            // DraveBex.Resources.Images.Cutters.cutter-cameo3.png.
            Image = ImageSource.FromResource("DraveBex.Resources.Images.Cutters."+id+".png");
            switch (Name)
            {
                // Carriage 2 is off for the three portrait models and unknown IDs, and on for all
                // the others.
                case CutterPortrait2: isCarriage2Supported = false; break;
                case CutterPortrait3: isCarriage2Supported = false; break;
                case CutterPortrait4: isCarriage2Supported = false; break;
                case CutterCameo3: isCarriage2Supported = true; break;
                case CutterCameo4: isCarriage2Supported = true; break;
                case CutterCameo4plus: isCarriage2Supported = true; break;
                case CutterCameo4pro: isCarriage2Supported = true; break;
                case CutterCameo5: isCarriage2Supported = true; break;
                case CutterCameo5plus: isCarriage2Supported = true; break;
                case CutterCurio2: isCarriage2Supported = true; break;
                case CutterCameoProMk2: isCarriage2Supported = true; break;
                default: isCarriage2Supported = false; break;
            }

            // Only the Curio 2 supports a tray.
            if (Name == CutterCurio2)
                isTraySupported = true;
            else
                isTraySupported = false;

            // Auto cross-cut is on for portrait4, cameo5, cameo5plus and cameoProMk2 only.
            switch (Name)
            {
                case CutterPortrait2: isAutoCrossCutSupported = false; break;
                case CutterPortrait3: isAutoCrossCutSupported = false; break;
                case CutterPortrait4: isAutoCrossCutSupported = true; break;
                case CutterCameo3: isAutoCrossCutSupported = false; break;
                case CutterCameo4: isAutoCrossCutSupported = false; break;
                case CutterCameo4plus: isAutoCrossCutSupported = false; break;
                case CutterCameo4pro: isAutoCrossCutSupported = false; break;
                case CutterCameo5: isAutoCrossCutSupported = true; break;
                case CutterCameo5plus: isAutoCrossCutSupported = true; break;
                case CutterCurio2: isAutoCrossCutSupported = false; break;
                case CutterCameoProMk2: isAutoCrossCutSupported = true; break;
                default: isAutoCrossCutSupported = false; break;
            }

            // IPT is enabled for exactly five IDs: curio2, portrait4, cameo5, cameo5plus and
            // cameoProMk2.
            switch (Name)
            {
                case CutterCurio2: isIPTSupported = true; break;
                case CutterPortrait4: isIPTSupported = true; break;
                case CutterCameo5: isIPTSupported = true; break;
                case CutterCameo5plus: isIPTSupported = true; break;
                case CutterCameoProMk2: isIPTSupported = true; break;
                default: isIPTSupported = false; break;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Answers per mat type from the name-based model tests. For example, a cameo5 gets false
        /// for MatType.Portrait and true for Portrait4. The Curio 2 is the only model refused
        /// MatType.None and the only one accepting Protector, and mat types not listed return
        /// false.
        /// </summary>
        public bool IsMatSupported(MatType matType)
        {
            switch (matType)
            {
                case MatType.None: return !IsCurio2;
                case MatType.Protector: return IsCurio2;
                case MatType.Portrait: return !(IsPortrait4 || IsCameo5X);
                case MatType.Portrait4: return IsPortrait4 || IsCameo5X || IsCameoProMk2;
                case MatType.ESPortrait: return IsPortrait4;
                case MatType.Cameo12x12: return IsCameo || IsCurio2;
                case MatType.ES12x12: return IsCameo5X;
                case MatType.Emboss12x12: return IsCurio2 || IsCameo5X || IsCameoProMk2;
                case MatType.Cameo12x24: return IsCameo;
                case MatType.Cameo15x15: return IsCameo4Plus || IsCameo4Pro || IsCameo5Plus || IsCameoProMk2;
                case MatType.Cameo24x24: return IsCameo4Pro || IsCameoProMk2;
                default: return false;
            }
        }
		
		/// <summary>
		/// A second check for the Curio 2 that also looks at the tray. No mat is allowed only on
		/// the debris tray and the protector mat only on the electrostatic tray, three mat types
		/// are allowed on any tray, and the rest are refused. It does not look at this spec's own
		/// model.
		/// </summary>
		public bool IsMatSupportedCurio(MatType matType, TrayType trayType)
        {
            switch (matType)
            {
                case MatType.None: return trayType == TrayType.Debris;
                case MatType.Protector: return trayType == TrayType.Electrostatic;
                case MatType.Portrait: return true;
                case MatType.Cameo12x12: return true;
                case MatType.Emboss12x12: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Order matters because matching is by case-insensitive substring: "CAMEO 4 PLUS" and
        /// "CAMEO 4 PRO" are tested before "CAMEO 4", and "CAMEO 5 PLUS" before "CAMEO 5".
        /// Otherwise a device named "CAMEO 4 PLUS" would be taken as a plain Cameo 4. A null name,
        /// or one matching no pattern, gives null.
        /// </summary>
        public static CutterSpec CreateFromDeviceName(string name)
        {
            if (name == null)
                return null;
            if (name.Contains("CAMEO3", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo3);
            if (name.Contains("Portrait 4", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterPortrait4);
            if (name.Contains("Portrait 3", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterPortrait3);
            if (name.Contains("Portrait2", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterPortrait2);
            if (name.Contains("CAMEO 4 PLUS", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo4plus);
            if (name.Contains("CAMEO 4 PRO", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo4pro);
            if (name.Contains("CAMEO 4", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo4);
            if (name.Contains("CURIO 2", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCurio2);
            if (name.Contains("CAMEO 5 PLUS", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo5plus);
            if (name.Contains("CAMEO 5", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameo5);
            if (name.Contains("MARK2", StringComparison.InvariantCultureIgnoreCase))
                return new CutterSpec(CutterCameoProMk2);
            return null;
        }

        /// <summary>
        /// Uses the cutter argument rather than this instance's Name; unknown IDs fall back to
        /// Letter, as the portrait models do.
        /// </summary>
        public MediaType GetDefaultMediaForCutter(string cutter)
        {
            switch (cutter)
            {
                case CutterPortrait2:
                case CutterPortrait3:
                case CutterPortrait4: return MediaType.Letter;
                case CutterCurio2:
                case CutterCameo3:
                case CutterCameo4:
                case CutterCameo5: return MediaType.p12x12;
                case CutterCameo4plus:
                case CutterCameo5plus: return MediaType.p15x15;
                case CutterCameo4pro:
                case CutterCameoProMk2: return MediaType.p24x24;

                default: return MediaType.Letter;
            }
        }

        /// <summary>
        /// Only the large and cameo-specific sizes are restricted. Custom is always refused, and
        /// any media type not listed, such as Letter, is accepted by every model.
        /// </summary>
        public bool IsMediaSupported(MediaType mediaType) {
            switch (mediaType) {
                case MediaType.p24x24: return IsCameo4Pro || IsCameoProMk2;
                case MediaType.p15x15: return IsCameo4Plus || IsCameo4Pro || IsCameo5Plus || IsCameoProMk2;
                case MediaType.p12x24: return IsCameo;
                case MediaType.p12x12: return IsCameo || IsCurio2;
                case MediaType.A3: return IsCameo;
                case MediaType.Custom: return false;
                default: return true;
            }
        }
    }
}
