/*
 * Backs a mat-selection popup. It exposes the active cut job's mat, media, cutter and tray,
 * filters the mat catalogue down to what the current cutter accepts, and maps a chosen mat label
 * to a MatType. Every job-related property reads cutJobManager.ActiveCutJob afresh, so the values
 * follow whichever job is active when they are read. Setting CuttingMatSize saves the choice to
 * settings and, while media selection is automatic, re-derives the media from the new mat.
 */
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DraveBex.ViewModels.Arrange 
{
    class ChangeMatPopupViewModel : ViewModelBase 
    {
        
        private readonly ICutJobManager cutJobManager;
        private readonly ObservableCollection<string> chooseMats = new ObservableCollection<string>();
        public ObservableCollection<string> ChooseMatsList => chooseMats;
        /// <summary>
        /// These are not cached: each read goes through ActiveCutJob, so switching the active job
        /// changes what they return.
        /// </summary>
        public CuttingMat CuttingMat => cutJobManager.ActiveCutJob.CuttingMat;
        public MediaSpec MediaSpec => cutJobManager.ActiveCutJob.MediaSpec;
        public CutterSpec Cutter => cutJobManager.ActiveCutJob.GetCutter;
        public TrayType Tray => cutJobManager.ActiveCutJob.Tray.Type;
        private readonly ISettings settings;
        private string cuttingMatSize = "";
        public string CuttingMatSize
        {
            get => cuttingMatSize;
            set
            {
                // The side effects run only when SetProperty reports a change, so assigning the
                // same size again neither rewrites settings nor resets the media.
                if (SetProperty(ref cuttingMatSize, value))
                {
                    settings.MatSize = value;
                    if (mediaType == "media_automatic")
                    {
                        MediaSpec.SetMediaAuto(value);
                    }
                }
            }
        }
        /// <summary>
        /// A null or empty MediaSize counts as automatic, so an unset setting and the stored
        /// literal "media_automatic" both take the automatic path.
        /// </summary>
        private string mediaType => string.IsNullOrEmpty(settings.MediaSize) ? "media_automatic" : settings.MediaSize;

        public ChangeMatPopupViewModel(ICutJobManager cutJobManager, ISettings settings)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
        }

        /// <summary>
        /// Cutters flagged IsCurio2 also need the tray type to decide whether a mat is supported;
        /// other cutters decide from the mat type alone. Filtering is deferred, so the predicate
        /// runs only when the caller enumerates the result.
        /// </summary>
        public IEnumerable<string> GetCuttingMats()
        {
            var cutter = cutJobManager.ActiveCutJob.GetCutter;
            var tray = cutJobManager.ActiveCutJob.Tray.Type;
            if (cutter.IsCurio2)
            {
                return CuttingMat.GetCuttingMats()
                    .Where((m) => cutter.IsMatSupportedCurio(CuttingMat.NameToType(m), tray));
            }
            else
            {
                return CuttingMat.GetCuttingMats()
                    .Where((m) => cutter.IsMatSupported(CuttingMat.NameToType(m)));
            }
        }
        public string Translate(string str)
        {
            return DraveBex.Resources.Translator.GetString(str);
        }
        /// <summary>
        /// Matches by substring in a fixed order, so a longer name must be tested before any name
        /// it contains: "ESPortrait" contains "Portrait", and "ES12x12" contains "12x12". For
        /// example, "Mat ES12x12" returns ES12x12, while "Plain 12x12" falls through to Cameo12x12.
        /// Text that matches nothing yields None. A null argument throws at Contains, and
        /// Enum.Parse throws if MatType has no member with the given name.
        /// </summary>
        public MatType GetMatTypeFromString(string selected)
        {
            MatType theMat;
            if (selected.Contains("Portrait4"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Portrait4");
            }
            else if (selected.Contains("ESPortrait"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "ESPortrait");
            }
            else if (selected.Contains("Portrait"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Portrait");
            }
            else if (selected.Contains("Protector"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Protector");
            }
            else if (selected.Contains("Emboss12x12"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Emboss12x12");
            }
            else if (selected.Contains("ES12x12"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "ES12x12");
            }
            else if (selected.Contains("12x12"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Cameo12x12");
            }
            else if (selected.Contains("12x24"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Cameo12x24");
            }
            else if (selected.Contains("15x15"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Cameo15x15");
            }
            else if (selected.Contains("24x24"))
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "Cameo24x24");
            }
            else
            {
                theMat = (MatType)System.Enum.Parse(typeof(MatType), "None");
            }
            return theMat;
        }
    }
}
