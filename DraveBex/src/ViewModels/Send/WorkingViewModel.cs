/*
 * Runs a real cut job and turns its result into the flags and messages the view binds to.
 * InitializeAsync takes the dev-mode flag and starts StartCutJob. That method resets state and
 * hooks the active device's StateChanged event so a disconnect mid-job sets ErrorMessage. It
 * registers print-and-cut marks when they are shown, cuts each tool, then unhooks the handler. On
 * success, a satisfaction prompt feeds analytics and leads either to a store review request or to
 * a troubleshooting prompt. Prompts reach the view by setting ConfirmConfig and sending a
 * "ConfirmConfig" message. Cancel stops the job after the user accepts the cancel popup.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Nito.AsyncEx;
using Plugin.StoreReview;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels.Arrange;
using SkiaSharp;
using Xamarin.Forms;
using CutJob = DraveBex.Cutting.CutJob;

namespace DraveBex.ViewModels.Send
{
    partial class WorkingViewModel : WorkingViewModelBase
    {
        private readonly ISRTBluetoothManager btManager;
        private readonly ISettings settings;

        private IDisposable confirmCancelDialog;
        private ICutJobManager job;
        /// <summary>
        /// Set by Cancel and reset at each start; DoCutJobAnalytics reads it so a user cancel is
        /// reported as "Canceled" instead of the job's result name.
        /// </summary>
        private bool jobCanceled;
        private bool isDevModeActive;
        /// <summary>
        /// True when the cutter spec name contains "portrait" and IsPortrait4 is false; such
        /// cutters never get CanBeCanceled or the cancel popup.
        /// </summary>
        private bool isCancelJobNotSupported;

        [ObservableProperty]
        bool isJobInProgress;

        [ObservableProperty]
        bool registrationFailed;

        [ObservableProperty]
        bool canBeCanceled;

        [ObservableProperty]
        bool isJobComplete;

        [ObservableProperty]
        bool isJobFailed;

        [ObservableProperty]
        bool notMatless;

        [ObservableProperty]        
        string errorMessage;

        [ObservableProperty]
        string gpglCode = string.Empty;

        [ObservableProperty]
        bool isCancelJobPopupVisible;

        public ConfirmConfig ConfirmConfig
        {
            get;
            private set;
        }

        public WorkingViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager, ISettings settings) : base(cutJobManager)
        {
            this.btManager = btManager;
            this.settings = settings;
            job = cutJobManager;

            CutterSpec spec = cutJobManager.ActiveCutJob.GetCutter;

            isCancelJobNotSupported = spec.Name.Contains("portrait") && !spec.IsPortrait4;
        }

        public override Task InitializeAsync(object parameter)
        {
            // The parameter must be a boxed bool. Dev mode passes false as GetCutData's last
            // argument and, after the job, hands the GPGL log to the view.
            isDevModeActive = (bool)parameter;
            return StartCutJob();
        }

        [RelayCommand]
        Task ReturnToArrange()
        {
            return NavigationService.GoBackToAsync<FlyoutViewModel>();
        }

        [RelayCommand]
        Task ReturnToActionPreview()
        {
            return NavigationService.GoBackToAsync<ActionPreViewModel>();
        }

        public async Task StartCutJob()
        {
            // Every flag is reset so that a rerun starts from a clean state. The handler is
            // subscribed (once) before the job starts, so a disconnect during cutting updates ErrorMessage.
            btManager.getActiveDevice().StateChanged -= Device_StateChanged;
            btManager.getActiveDevice().StateChanged += Device_StateChanged;
            IsJobComplete = false;
            IsJobFailed = false;
            IsJobInProgress = true;
            CanBeCanceled = !isCancelJobNotSupported;
            jobCanceled = false;
            NotMatless = false;
            ErrorMessage = "";
            CutJobResult result = CutJobResult.InvalidJob;
            bool cutterDisconnected = false;
            // With reg marks shown, registration must succeed before any cutting starts, and
            // StartCutting shifts the cut origin by the reg-mark margins.
            bool checkForRegMarks = App.mainscene.ShowRegMarks;


            MediaSpec media = cutJobManager.ActiveCutJob.MediaSpec;
            CuttingMat cutterMat = cutJobManager.ActiveCutJob.CuttingMat;
            SKPoint mediaOffset = cutterMat.getMediaOffset(media);

            // Cleared so that, in dev mode, only this run's commands are shown.
            cutJobManager.ActiveCutJob.GpglLog.Clear();

            if (checkForRegMarks)
            {
                RegistrationFailed = false;
                // When the scene has no cut data for TOOL1, registration gets origin 1 instead of
                // 0.
                bool isRetry = App.mainscene.HasAnyCutData(CutJob.TOOL1) == false;
                int mediaOffsetOrigin = isRetry ? 1 : 0;
                // If registration does not succeed, cutting is skipped and its result is kept; a
                // RegMarksError result then sets RegistrationFailed below.
                result = await cutJobManager.ActiveCutJob.RetryRegistration(btManager.getActiveDevice(), mediaOffsetOrigin);

                if (result == CutJobResult.Success)
                {
                    result = await StartCutting(media, cutterMat, checkForRegMarks, result);
                }
            }
            else
            {
                result = await StartCutting(media, cutterMat, checkForRegMarks, result);
            }

            // The job is over here whatever the outcome; removing the handler stops later
            // disconnects from changing ErrorMessage.
            IsJobInProgress = false;
            CanBeCanceled = false;
            btManager.getActiveDevice().StateChanged -= Device_StateChanged;

            // Outcomes are checked in order. A reg-mark error comes first. Success counts only if
            // Cancel has not already set IsJobFailed. Anything else is a failure, and its message
            // depends on whether the device now reports a disconnected state.
            if (result == CutJobResult.RegMarksError)
            {
                RegistrationFailed = true;
                ErrorMessage = Lang.RegMarksFailed;
                IsCancelJobPopupVisible = false;
            }
            else if (result == CutJobResult.Success && !IsJobFailed)
            {
                IsJobComplete = true;
                if (confirmCancelDialog != null)
                {
                    try
                    {
                        confirmCancelDialog.Dispose();
                    }
                    finally
                    {
                        confirmCancelDialog = null;
                    }
                }

                // The answer is stored as Happy and tracked, then yes leads to Rate and no to the
                // troubleshooting prompt; a success is tracked only once the prompt is answered.
                var config = new ConfirmConfig
                {
                    Title = Lang.JobCompletedPromptTitle,
                    Message = Lang.JobCompletedPromptMessage,
                    OkText = Lang.Yes,
                    CancelText = Lang.No,
                    OnAction = ok =>
                    {
                        cutJobManager.Analytics.Happy = ok;
                        TrackAnalytics();
                        if (ok)
                        {
                            Rate();
                        }
                        else
                        {
                            ConfirmThroubleshooting();
                        }
                    }
                };
                Confirm(config);
            }
            else
            {
                // The state is read now rather than taken from the event, so a disconnect is
                // reported even after the handler was removed.
                var status = btManager.getActiveDevice().GetState();
                if (status == BluetoothState.DeviceDisconnected || status == BluetoothState.Disconnected)
                {
                    cutterDisconnected = true;
                    ErrorMessage = Lang.CutterDisconnected;
                    IsCancelJobPopupVisible = false;
                }
                else
                {
                    ErrorMessage = Lang.JobFailed;
                }
                IsCancelJobPopupVisible = false;
                IsJobFailed = true;
            }
            // Analytics are populated for every outcome, including reg-mark errors.
            DoCutJobAnalytics(cutterDisconnected, result);
            if (isDevModeActive)
            {
                // In dev mode the log is formatted to text and the view is told via "ShowGpgl" to
                // display it.
                gpglCode = string.Format("{0}", cutJobManager.ActiveCutJob.GpglLog);
                MessagingCenter.Send(this, "ShowGpgl");
            }
        }

        /// <summary>
        /// Cuts tool 0 and then tool 1, skips any tool without cut data, and stops at the first
        /// result that is not Success. If neither tool has data, the incoming result is returned
        /// unchanged: InvalidJob on the plain path, Success after registration. With reg marks the
        /// origin starts at minus the reg-mark left and top margins. X is always shifted by the
        /// absolute X of the media offset. For example, margins (10, 10) and an offset X of -5 give
        /// (-5, -10).
        /// </summary>
        private async Task<CutJobResult> StartCutting(MediaSpec media, CuttingMat cutterMat, bool checkForRegMarks, CutJobResult result)
        {
            RegMarkSettings regmarkSettings = new RegMarkSettings();

            SKPoint cutOffset = checkForRegMarks ? new SKPoint(-regmarkSettings.Left, -regmarkSettings.Top) : SKPoint.Empty;
            SKPoint movedCutOffset = media.GetMediaOffset(cutterMat.cutArea, cutterMat.name);
            cutOffset.X += Math.Abs(movedCutOffset.X);
            for (int tool = 0; tool < 2; tool++)
            {
                if (App.mainscene.HasAnyCutData(tool))
                {
                    var cutDataSegments = App.mainscene.GetCutData(media.GetMediaRect(cutterMat), cutOffset, tool, cutJobManager.ActiveCutJob.GetIPT(tool), !isDevModeActive);

                    result = await cutJobManager.ActiveCutJob.StartCutJob(
                        btManager.getActiveDevice(), cutDataSegments, App.mainscene.GetStartPoint, tool, checkForRegMarks);
                    if(result != CutJobResult.Success)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The progress label is chosen in priority order: a disconnect first, then a user cancel,
        /// then the result's enum name.
        /// </summary>
        private void DoCutJobAnalytics(bool cutterDisconnected, CutJobResult result)
        {
            cutJobManager.Analytics.Mirror = App.mainscene.IsMirrored;
            cutJobManager.Analytics.PrintAndCut = App.mainscene.ShowRegMarks;

            string progress;
            if (cutterDisconnected)
            {
                progress = "CutterDisconnected";
            }
            else if (jobCanceled)
            {
                progress = "Canceled";
            }
            else
            {
                progress = result.ToString();
            }

            cutJobManager.Analytics.Populate(cutJobManager.ActiveCutJob, progress);

            // Only failures are tracked here; a successful job is tracked when its prompt is
            // answered.
            if (IsJobFailed)
            {
                TrackAnalytics();
            }
        }

        /// <summary>
        /// Only accepting this prompt opens troubleshooting; declining it does nothing.
        /// </summary>
        private void ConfirmThroubleshooting()
        {
            var config = new ConfirmConfig
            {
                Message = Lang.TroubleshootingPromptMessage,
                OkText = Lang.TroubleshootingPromptAcceptText,
                CancelText = Lang.TroubleshootingPromptCancelText,
                OnAction = ok =>
                {
                    if (ok)
                    {
                        Troubleshoot();
                    }
                }
            };
            Confirm(config);
        }

        /// <summary>
        /// Successes counts up to 3 and then stays there, and a review is requested from the second
        /// success on. For example, a stored 0 becomes 1 with no request, while a stored 1 becomes
        /// 2 and requests one.
        /// </summary>
        private void Rate()
        {
            int success = settings.Successes;
            if (success < 3)
            {
                success++;
                settings.Successes = success;
            }
            if (success >= 2)
            {
                CrossStoreReview.Current.RequestReview(false);
            }
        }

        /// <summary>
        /// The property is set before sending, so a subscriber reading ConfirmConfig when the
        /// message arrives sees this config.
        /// </summary>
        private void Confirm(ConfirmConfig config)
        {
            ConfirmConfig = config;
            MessagingCenter.Send(this, "ConfirmConfig");
        }

        public void ShowCancelJobPopup()
        {
            // Cutters that cannot cancel a job never see the popup.
            if (!isCancelJobNotSupported)
            {
                IsCancelJobPopupVisible = true;
            }
        }

        /// <summary>
        /// Only the "Accept" button stops the job; any other value just hides the popup. After
        /// StopCutJob completes, the job is marked canceled and failed. NotMatless is true unless
        /// the mat name is "matType_None" or "matType_Protector". The view then returns to the
        /// action preview.
        /// </summary>
        [RelayCommand]
        public async void Cancel(string button)
        {
            if (button == "Accept")
            {
                await cutJobManager.ActiveCutJob.StopCutJob();
                jobCanceled = true;
                CanBeCanceled = false;
                ErrorMessage = Lang.JobFailed;
                NotMatless = cutJobManager.ActiveCutJob.CuttingMat.Name != "matType_None" && cutJobManager.ActiveCutJob.CuttingMat.Name != "matType_Protector";
                IsJobFailed = true;
                IsCancelJobPopupVisible = false;
                await ReturnToActionPreview();
            }
            else
            {
                IsCancelJobPopupVisible = false;
            }
        }

        /// <summary>
        /// Ignores events from any device other than the current active one. On a disconnect it
        /// sets the message and unsubscribes itself.
        /// </summary>
        protected void Device_StateChanged(object sender, BluetoothState state)
        {
            if (sender == btManager.getActiveDevice() && (state == BluetoothState.DeviceDisconnected || state == BluetoothState.Disconnected))
            {
                ErrorMessage = Lang.CutterDisconnected;
                btManager.getActiveDevice().StateChanged -= Device_StateChanged;
            }
        }

        public void TrackAnalytics()
        {
            cutJobManager.Analytics.Track();
        }
    }
}
