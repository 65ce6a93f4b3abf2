/*
 * Edits the active cut job's auto cross-cut feed length and force. Both properties write straight
 * through to the CutJob without raising change notifications. The force is seeded from the job's
 * ACC tool force when the view model is built. Continue switches auto cross-cut on and pushes the
 * action preview screen.
 */
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;

using CommunityToolkit.Mvvm.Input;

using DraveBex.Models;
using DraveBex.Cutting;

namespace DraveBex.ViewModels.Send
{
    internal partial class AutoCrossCutViewModel: ViewModelBase
    {
        private CutJob cutJob;

        public float FeedLength {
            get {
                return cutJob.AutoCrossCutFeedLength;
            }
            set {
                cutJob.AutoCrossCutFeedLength = value;
            }
        }

        public int Force
        {
            get
            { 
                return cutJob.ACCforce;
            }
            set {
                cutJob.ACCforce = value;
            }
        }

        public CuttingMat CuttingMat { get { return cutJob.CuttingMat; } }
        public MediaSpec MediaSpec { get { return cutJob.MediaSpec; } }
        public CutterSpec Cutter { get { return cutJob.GetCutter; } }

        public AutoCrossCutViewModel(ICutJobManager cutJobManager): base()
        {
            this.cutJob = cutJobManager.ActiveCutJob;
            Force = cutJob.GetACCtoolForce();
        }

        [RelayCommand]
        private Task Continue()
        {
            cutJob.SetAutoCrossCut(true);
            return NavigationService.NavigateToAsync<ActionPreViewModel>();
        }

        public void OnAutoCrossCutSliderValueChanged(float value)
        {
            // Slider changes go straight into the cut job's feed length.
            FeedLength = value;
        }

    }
}
