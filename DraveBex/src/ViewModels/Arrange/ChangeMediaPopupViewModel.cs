/*
 * Backs a media-selection popup: setting MediaType applies the choice to the active cut job's
 * MediaSpec and saves it to settings.
 */
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Settings;
using System.Collections.ObjectModel;

namespace DraveBex.ViewModels.Arrange 
{
    class ChangeMediaPopupViewModel : ViewModelBase 
    {
        
        private ICutJobManager cutJobManager;
        private readonly ObservableCollection<string> chooseMedias = new ObservableCollection<string>();
        public ObservableCollection<string> chooseMediaList => chooseMedias;
        /// <summary>
        /// These read through ActiveCutJob on each access rather than holding a reference to one
        /// job.
        /// </summary>
        public CuttingMat CuttingMat => cutJobManager.ActiveCutJob.CuttingMat;
        public MediaSpec MediaSpec => cutJobManager.ActiveCutJob.MediaSpec;
        private readonly ISettings settings;
        private string mediaType;
        public string MediaType
        {
            get => mediaType;
            set
            {
                // This runs only on an actual change. "media_automatic" derives the media from the
                // current mat's name, and any other value is applied as a named media for the
                // configured machine type. The settings write comes last, so it happens only after
                // the MediaSpec call returns.
                if (SetProperty(ref mediaType, value))
                {
                    if (value == "media_automatic")
                    {
                        cutJobManager.ActiveCutJob.MediaSpec.SetMediaAuto(
                            cutJobManager.ActiveCutJob.CuttingMat.name);
                    }
                    else 
                    {
                        cutJobManager.ActiveCutJob.MediaSpec.SetMedia(value, settings.MachineType);
                    }
                    settings.MediaSize = value;
                }
            }
        }

        public ChangeMediaPopupViewModel(ICutJobManager cutJobManager, ISettings settings)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
        }
        public string Translate(string str)
        {
            return DraveBex.Resources.Translator.GetString(str);
        }
    }
}
