/*
 * Builds the active cut job from saved settings when constructed: cutter type first, then the mat
 * (the cutter's default if no mat size is saved), then the tray and the media.
 */
using DraveBex.Models;
using DraveBex.Settings;

namespace DraveBex.Cutting
{
    class CutJobManager : ICutJobManager
    {
        public CutJob ActiveCutJob { get; }
        public AnalyticsData Analytics { get; } = new AnalyticsData();

        public CutJobManager(ISettings settings)
        {
            ActiveCutJob = new CutJob(CutterSpec.CutterCameo3);
            ActiveCutJob.SetCutter(settings.MachineType);

            if (string.IsNullOrEmpty(settings.MatSize))
            {
                ActiveCutJob.SetDefaultMatForCutter();
            }
            else
            {
                ActiveCutJob.CuttingMat.SetMatByName(settings.MatSize);
            }

            ActiveCutJob.Tray.SetTrayFromString(settings.TrayType);
            ActiveCutJob.MediaSpec.SetMedia(settings.MediaSize, settings.MachineType);
            if (!string.IsNullOrEmpty(settings.MatSize))
            {
                // Runs after SetMedia, so an empty or automatic media setting is resolved from the
                // saved mat size as the last step.
                if (string.IsNullOrEmpty(settings.MediaSize) || settings.MediaSize == "media_automatic")
                {
                    ActiveCutJob.MediaSpec.SetMediaAuto(settings.MatSize);
                }
            }
        }
    }
}
