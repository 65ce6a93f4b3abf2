/*
 * Holds the fixed list of cutter models offered in a chooser popup and switches the active job's
 * cutter when a different one is picked. GetCutterSpec returns the entry whose spec ID matches the
 * active cutter, or null when the active cutter is not among the eleven listed. SetNewCutterSpec
 * changes the cutter, stores it as the machine type, clears the saved mat and media sizes and
 * broadcasts a cutterChanged message. Choosing the cutter that is already active does nothing.
 */
using Newtonsoft.Json;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Navigation;
using DraveBex.Settings;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveBex.ViewModels.Intro
{
    class ChoosePopupViewModel : ViewModelBase
    {

        private ICutJobManager cutJobManager;
        private readonly ISettings settings;

        public ObservableCollection<CutterSpec> CuttersList
        {
            get
            {
                return chooseCutters;
            }
        }

        private ObservableCollection<CutterSpec> chooseCutters = new ObservableCollection<CutterSpec>();

        public ChoosePopupViewModel(ICutJobManager cutJobManager, ISettings settings)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
            // The collection keeps this insertion order.
            chooseCutters.Add(new CutterSpec("cutter-curio2"));
            chooseCutters.Add(new CutterSpec("cutter-cameo5plus"));
            chooseCutters.Add(new CutterSpec("cutter-cameo5"));
            chooseCutters.Add(new CutterSpec("cutter-cameoProMk2"));
            chooseCutters.Add(new CutterSpec("cutter-cameo4pro"));
            chooseCutters.Add(new CutterSpec("cutter-cameo4plus"));
            chooseCutters.Add(new CutterSpec("cutter-cameo4"));
            chooseCutters.Add(new CutterSpec("cutter-cameo3"));
            chooseCutters.Add(new CutterSpec("cutter-portrait4"));
            chooseCutters.Add(new CutterSpec("cutter-portrait3"));
            chooseCutters.Add(new CutterSpec("cutter-portrait2"));

        }

        /// <summary>
        /// Adds nothing to the base behaviour; the parameter is not used here.
        /// </summary>
        public override Task InitializeAsync(object continuePath)
        {
            return base.InitializeAsync(continuePath);
        }

        /**
      * Gets spec of the current cutter.
      */
        public CutterSpec GetCutterSpec()
        {
            foreach (CutterSpec c in chooseCutters)
            {
                // Matches by spec ID, reading the active job's cutter on each iteration.
                if (c.CutterSpecID == cutJobManager.ActiveCutJob.GetCutter.CutterSpecID)
                {
                    return c;
                }
            }
            return null;
        }

        public void SetNewCutterSpec(string CutterSpecID)
        {
            // The early return leaves settings untouched and sends no message when the same ID is
            // chosen again.
            if (cutJobManager.ActiveCutJob.GetCutter.CutterSpecID == CutterSpecID)
            {
                return;
            }

            cutJobManager.ActiveCutJob.SetCutter(CutterSpecID);
            settings.MachineType = CutterSpecID;
            // Clearing both sizes drops values that were stored for the previous cutter.
            settings.MatSize = null;
            settings.MediaSize = null;

            // Subscribers to cutterChanged receive this view model as the sender.
            MessagingCenter.Send(this, "cutterChanged");
        }
    }
}
