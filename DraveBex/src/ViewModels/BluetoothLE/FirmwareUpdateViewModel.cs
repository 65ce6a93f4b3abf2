using Acr.UserDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Resources;
using DraveBex.Settings;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveBex.ViewModels.BluetoothLE
{
    /// <summary>
    /// A screen shown during firmware update.
    /// </summary>
    public partial class FirmwareUpdateViewModel : ViewModelBase
    {
        #region Constructors

        public FirmwareUpdateViewModel(ISRTBluetoothManager btManager, ISettings settings) : base()
        {
            this.btManager = btManager;
            firmware = new Firmware(btManager.getActiveDevice(), settings);
        }

        #endregion

        /// <summary>
        /// Go back to the parent screen.
        /// </summary>
        private void OnCompleted()
        {
            NavigationService.GoBackAsync();
        }

        #region Fields

        private readonly ISRTBluetoothManager btManager;
        private readonly Firmware firmware;
        private ISRTBluetoothDevice updatedDevice;

        /// <summary>
        /// The source is never reset, so each instance handles one update.
        /// </summary>
        private readonly CancellationTokenSource firmwareUpdateCancellationSource
           = new CancellationTokenSource();

        #endregion

        #region Commands

        /// <summary>
        /// Ask the user to confirm cancelling the update.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            RequestCancellation();
        }

        /// <summary>
        /// Finish the update cycle and return to the original screen.
        /// </summary>
        [RelayCommand]
        private void Continue()
        {
            if (updatedDevice != null)
                updatedDevice.StateChanged -= FirmwareUpdateViewModelStateChanged;
            OnCompleted();                           
        }

        #endregion

        /// <summary>
        /// Cancel the current firmware upload.
        /// </summary>
        private void CancelUpdate()
        {
            // Cancel the firmware update.
            firmwareUpdateCancellationSource.Cancel();
        }

        #region Handle user requests for cancellation

        /// <summary>
        /// Request user confirmation for cancelling
        /// the current firmware update.
        /// </summary>
        /// <returns>True if the user has been asked for confirmation</returns>
        public bool RequestCancellation()
        {
            // The confirmation dialog does not block. True means only that the prompt was shown,
            // not that the update was cancelled.
            if (IsCompleted)
                return false; // already done - cancellation is too late

            // Confirm cancelling the firmware update
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = Lang.UpdateFirmwarePromptConfirmCancellation,
                OnAction = (ok) =>
                    {
                        if (ok) CancelUpdate();
                    }
            });
            return true;
        }

        #endregion

        #region Reporting progress

        private int ticks0Index;
        private readonly long[] ticks0 = new long[3];
        private readonly double[] progress0 = new double[3];
        private double transferSpeed;
        private int packetsCount = 0;

        /// <summary>
        /// Callback to report update progress.  The time left
        /// is recalculated every 25 progress reports.
        /// </summary>
        /// <param name="p">Progress from 0 to 1</param>
        private void UpdateProgress(double p)
        {
            Progress = p;

            if (++packetsCount % 25 == 0)
            {
                // Before the first 250-packet sample, speed is measured from the start of the
                // upload. All slots hold the start time and zero progress.
                if (packetsCount < 250)
                {
                    // Prime the current transfer speed
                    transferSpeed = (p - progress0[ticks0Index])
                                  / (DateTime.Now.Ticks - ticks0[ticks0Index]);
                }
                // transferSpeed is progress per 100 ns tick, so this gives the remaining ticks
                // that TimeSpan expects. For example, at 1e-9 per tick and p = 0.5, that is 5e8
                // ticks, or 50 seconds.
                TimeSpan timeSpan = new TimeSpan((long)((1 - p) / transferSpeed));
                int timelimit = (int)timeSpan.TotalHours;
                // Whole hours come from TotalHours so an estimate over a day does not wrap. For
                // example, 1 h 5 min 3 s shows as "1:05:03".
                TimeLeft = $"{timelimit}{timeSpan.ToString(@"\:mm\:ss")}";

                // Every 250 packets recalculate the transfer speed using the
                // rolling average over 3 samples of 250 packets.
                if (packetsCount % 250 == 0)
                {
                    // This is the slot after the oldest one. After the index advances, speed spans
                    // the sample just written and the one before it. For example, at packet 500 it
                    // covers packets 250 to 500.
                    int secondsIndex = (ticks0Index + 2) % 3;
                    ticks0[secondsIndex] = DateTime.Now.Ticks;
                    progress0[secondsIndex] = p;
                    ticks0Index = (ticks0Index + 1) % 3;
                    transferSpeed = (p - progress0[ticks0Index])
                                  / (ticks0[secondsIndex] - ticks0[ticks0Index]);
                }
            }
        }
        #endregion

        #region UI elements

        /// <summary>
        /// Bind the progress bar - between 0 (none) and 1 (complete).
        /// </summary>
        [ObservableProperty] private double progress;

        /// <summary>
        /// Bind whether the update has finished - whether success or failure.
        /// </summary>
        [ObservableProperty] private bool isCompleted;

        /// <summary>
        /// Bind the time remaining in progressing the firmware
        /// update - calculated from the transfer speed.
        /// </summary>
        [ObservableProperty] private string timeLeft;

        /// <summary>
        /// Bind the message displayed on update completion.
        /// </summary>
        [ObservableProperty] private string completionMessage;

        #endregion

        /// <summary>
        /// Sending the firmware to the plotter via Bluetooth
        /// begins here.  All the exceptions that can be thrown
        /// are caught and reported as a failed update.
        /// </summary>
        public override async Task InitializeAsync(object parameter)
        {
            bool success = false;
            try
            {
                // Setup the ring buffer to evaluate the rolling average transfer speed
                ticks0Index = 0;
                // Every slot starts at the same time with zero progress, so early speed readings
                // measure from the start.
                ticks0[0] = ticks0[1] = ticks0[2] = DateTime.Now.Ticks;
                Array.Clear(progress0, 0, 3);
                packetsCount = 0;

                // Progress<T> posts each report to the context captured here, so UpdateProgress
                // runs there and not on the transfer thread.
                success = await firmware
                    .UpdateFirmware(new Progress<double>(UpdateProgress),
                                    firmwareUpdateCancellationSource.Token);
            }
            catch (Exception) { }

            if (success)
            {
                // On success the screen stays open until the device reports a disconnect.
                updatedDevice = btManager.getActiveDevice();
                updatedDevice.StateChanged += FirmwareUpdateViewModelStateChanged;
                CompletionMessage = Lang.UpdateFirmwareSuccessMessage;
                firmware?.SaveFirmwareSettings();
            }
            else
            {
                // Cancellation is judged by the token, not by the caught exception type. A
                // cancelled upload leaves without a message and IsCompleted stays false.
                if (firmwareUpdateCancellationSource.IsCancellationRequested)
                {
                    // Cancelling: return immediately to the system page
                    OnCompleted();
                    return;
                }
                else
                {
                    CompletionMessage = Lang.UpdateFirmwareFailureMessage;
                }
            }
            // Once this is set, RequestCancellation stops prompting.
            IsCompleted = true;
        }

        private void FirmwareUpdateViewModelStateChanged(
                object sender, BluetoothState state)
        {
            if (state == BluetoothState.Disconnected)
            {
                // We are done
                ((ISRTBluetoothDevice)sender).StateChanged -= FirmwareUpdateViewModelStateChanged;
                // Navigation is pushed to the main thread whatever thread raised the event.
                Device.BeginInvokeOnMainThread(() => OnCompleted());
            }
        }
    }
}
