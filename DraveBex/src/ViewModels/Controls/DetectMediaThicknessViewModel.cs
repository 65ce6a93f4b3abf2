/*
 * Runs a media-thickness measurement on the active device and tracks whether the view should
 * appear busy. IsOperationInProgress combines two private flags, one set while a measurement runs
 * and one set while a heat-pen preheat reports Heating, so either activity keeps the view busy
 * until both end. Preheat updates arrive by message only when one of the active job's two tools is
 * the heat pen.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveBex.ViewModels.Controls
{
    public partial class DetectMediaThicknessViewModel : ViewModelBase
    {
        private readonly ISRTBluetoothManager btManager;
        private readonly ICutJobManager cutJobManager;
        /// <summary>
        /// isDetecting and isHeating are the inputs; IsOperationInProgress is recomputed from them
        /// whenever either one changes.
        /// </summary>
        private bool isOperationInProgress;
        private bool isDetecting;
        private bool isHeating;
        public bool IsOperationInProgress
        {
            get { return isOperationInProgress; }
            set
            {
                // Notification is raised only when the value actually changes.
                if (isOperationInProgress != value)
                {
                    isOperationInProgress = value;
                    OnPropertyChanged(nameof(IsOperationInProgress));
                }
            }
        }

        [ObservableProperty]
        private string mediaThickness = string.Empty;

        public DetectMediaThicknessViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.btManager = btManager;
            this.cutJobManager = cutJobManager;
            var tool0 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL1);
            var tool1 = cutJobManager.ActiveCutJob.GetTool(CutJob.TOOL2);
            // The first tool slot is dereferenced without a check, so it must hold a tool; the
            // second slot may be empty.
            if (tool0.Name == "tooltype-heatpen" || (tool1 != null && tool1.Name == "tooltype-heatpen"))
            {
                MessagingCenter.Subscribe<LoadToolsViewModel, PreheatButtonStates>(this, "PreheatStateChanged", OnPreheatStateChanged);
            }
        }

        [RelayCommand]
        private async void DetectMediaThickness()
        {
            isDetecting = true;
            IsOperationInProgress = true;
            try
            {
                var device = btManager.getActiveDevice();
                await cutJobManager.ActiveCutJob.DetectMediaThickness(device);
                // Detection must finish before the reading is retrieved; the returned text
                // replaces MediaThickness.
                MediaThickness = await cutJobManager.ActiveCutJob.RetrieveMediaThickness(device);
            }
            catch (Exception ex)
            {
                Log.Warning(nameof(DetectMediaThicknessViewModel), ex.Message);
            }
            finally
            {
                isDetecting = false;
                // Busy falls back to the heating state rather than to false, so a preheat still
                // running keeps the view busy.
                IsOperationInProgress = isHeating;
            }
        }

        private void OnPreheatStateChanged(LoadToolsViewModel sender, PreheatButtonStates HeatpenStatus)
        {
            // Heating marks the view busy, and any other preheat state clears it unless detection is running.
            isHeating = HeatpenStatus == PreheatButtonStates.Heating;
            IsOperationInProgress = isHeating || isDetecting;
        }

        /// <summary>
        /// Passes the command text and the active device to the active job; async void, so the
        /// caller sees neither completion nor errors.
        /// </summary>
        public async void Nudge(string command)
        {
            await cutJobManager.ActiveCutJob.Nudge(command, btManager.getActiveDevice());
        }
    }
}
