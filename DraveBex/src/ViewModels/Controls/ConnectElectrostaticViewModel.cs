/*
 * Polls the active Bluetooth cutter for its mat detection reading and exposes the result as an
 * observable status. StartPolling subscribes to device state changes and starts a background loop
 * that sends a query, reads the reply and maps it to a status about every 500 ms. StopPolling
 * cancels and drops the shared token source, and that ends the loop. It is reached from a
 * disconnect-type state change, from the stop message or from Dispose. The poll flag and
 * tokenSource are the shared state: while the flag is true, further StartPolling calls do nothing.
 * Start, stop and unsubscribe requests also arrive as messages from the make-it view model.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using DraveBex.BluetoothLE;
using DraveBex.Models;
using DraveBex.Views;
using DraveBex.ViewModels.Send;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using DraveBex.Cutting;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraveBex.ViewModels.Controls
{
    public partial class ConnectElectrostaticViewModel : ViewModelBase, IDisposable
    {
        private readonly ICutJobManager cutJobManager;
        private readonly ISRTBluetoothManager btManager;


        public ConnectElectrostaticViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.cutJobManager = cutJobManager;

            this.btManager = btManager;
            // Polling starts here only if the active device is already connected; later starts
            // come through the start message.
            StartPolling();

            MessagingCenter.Subscribe<Send.MakeItViewModel>(this, "ElectrostaticStartPoll", OnStartPoll);
            MessagingCenter.Subscribe<Send.MakeItViewModel>(this, "ElectrostaticStopPoll", OnStopPoll);
            MessagingCenter.Subscribe<Send.MakeItViewModel>(this, "Unsubscribe", OnUnsubscribe);
        }


        /// <summary>
        /// Makes Dispose(bool) run StopPolling only on its first call.
        /// </summary>
        bool disposedValue = false; // To detect redundant calls

        public void StartPolling()
        {
            var device = btManager.getActiveDevice();
            // The poll flag keeps a repeated call from adding a second StateChanged handler and a
            // second loop; a device in any state other than Connected leaves polling off.
            if (!poll && device.GetState() == BluetoothState.Connected)
            {
                poll = true;
                device.StateChanged += DeviceStateChanged;
                device.Sync();
                // Any earlier source is disposed before being replaced, so each loop gets a fresh
                // token.
                tokenSource?.Dispose();
                tokenSource = new CancellationTokenSource();
                // PollLoop is async, so the task returned here completes at its first await; the
                // loop's own captured token decides how long it runs.
                Task.Factory.StartNew(PollLoop, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Queries the sensor about every 500 ms until cancelled. Cancellation of the token taken
        /// when the loop starts ends the do-while.
        /// </summary>
        private async Task PollLoop()
        {
            // The token is captured once, so later changes to tokenSource do not reach this loop;
            // if the source is already null, a cancelled token makes the loop run one pass and
            // exit.
            var token = tokenSource?.Token ?? new CancellationToken(true);
            do
            {
                try
                {
                    await PollElectrostaticSensor();
                    await Task.Delay(500, token);
                    // Covers a cancellation that arrives after the delay has already completed.
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Exit the loop when cancellation is requested
                }
            } while (!token.IsCancellationRequested);
        }



        /// <summary>
        /// The generated CurrentMatDetectionStatus property raises change notification; it is
        /// written both by the polling loop and by DeviceStateChanged.
        /// </summary>
        [ObservableProperty]
        private MatOrMediaDetectionStatus currentMatDetectionStatus;

        private bool poll = false;
        private CancellationTokenSource tokenSource;

        public async Task PollElectrostaticSensor()
        {
            // Every exception from sending, reading or parsing is caught and dropped, including
            // cancellation and a null tokenSource after StopPolling, so a failed poll just leaves
            // the status as it was.
            try
            {
                bool sent = false;
                // Only the two cutter kinds checked here are queried; for any other cutter sent
                // stays false and nothing is read.
                if (cutJobManager.ActiveCutJob.GetCutter.IsCameo5X)
                {
                    sent = await btManager.getActiveDevice().SendData(Encoding.ASCII.GetBytes("TG\u0003"), true, tokenSource.Token);
                }
                else if (cutJobManager.ActiveCutJob.GetCutter.IsPortrait4)
                {
                    sent = await btManager.getActiveDevice().SendData(Encoding.ASCII.GetBytes("TG\u0003"), true, tokenSource.Token);
                }


                if (sent)
                {
                    var response = await btManager.getActiveDevice().ReadAsync(tokenSource.Token);
                    var trimmed = response.TrimEnd('\u0003');
                    int value;
                    if (trimmed != null && int.TryParse(trimmed, out value))
                    {
                        // 0 maps to detected and 2 to not detected; any other number, such as 1,
                        // shows detection still in progress, and text that does not parse leaves
                        // the status unchanged.
                        CurrentMatDetectionStatus = value switch
                        {
                            0 => MatOrMediaDetectionStatus.MatDetected,
                            2 => MatOrMediaDetectionStatus.MatNotDetected,
                            _ => MatOrMediaDetectionStatus.DetectingMat,
                        };
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An event from a device other than the active one only detaches this handler from that
        /// device; for the active device, any state meaning the link is gone or unusable resets the
        /// status and stops polling.
        /// </summary>
        protected void DeviceStateChanged(object sender, BluetoothState state)
        {
            if (sender == btManager.getActiveDevice())
            {
                if (state == BluetoothState.Disconnecting ||
                    state == BluetoothState.Disconnected ||
                    state == BluetoothState.Failed ||
                    state == BluetoothState.NotAvailable ||
                    state == BluetoothState.NotAuthorized ||
                    state == BluetoothState.PoweredOff)
                {
                    // Resetting to DetectingMat keeps a stale reading from being shown after the
                    // link drops.
                    CurrentMatDetectionStatus = MatOrMediaDetectionStatus.DetectingMat;
                    StopPolling();
                }
            }
            else
            {
                ((ISRTBluetoothDevice)sender).StateChanged -= DeviceStateChanged;
            }
        }

        public void StopPolling()
        {
            poll = false;
            // Removing a handler that was never added has no effect, so this may run even when
            // polling never started.
            btManager.getActiveDevice().StateChanged -= DeviceStateChanged;

            if (tokenSource != null)
            {
                // Cancel comes before Dispose so the loop observes cancellation; nulling the field
                // lets a later StartPolling create a new source.
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Polling is stopped only on the explicit Dispose() path.
                if (disposing)
                {
                    StopPolling();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnStartPoll(MakeItViewModel model)
        {
            StartPolling();
        }

        private void OnStopPoll(MakeItViewModel model)
        {
            StopPolling();
        }

        /// <summary>
        /// Removes all three subscriptions so this instance gets no further messages; it does not
        /// stop a loop that is already running.
        /// </summary>
        private void OnUnsubscribe(MakeItViewModel model)
        {
            MessagingCenter.Unsubscribe<MakeItViewModel>(this, "ElectrostaticStartPoll");
            MessagingCenter.Unsubscribe<MakeItViewModel>(this, "ElectrostaticStopPoll");
            MessagingCenter.Unsubscribe<MakeItViewModel>(this, "Unsubscribe");
        }


    }
}
