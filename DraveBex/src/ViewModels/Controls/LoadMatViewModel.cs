/*
 * Polls the active Bluetooth device for its mat detection status and exposes the result as an
 * observable property for a view to bind. The constructor calls StartPolling, which only starts
 * when the device reports Connected and no loop is already running. StartPolling subscribes to
 * device state changes, syncs the device and launches a long-running loop on a fresh
 * CancellationTokenSource. Each pass sends an escape command, reads the reply, maps the parsed
 * number to a status and waits half a second. A disconnect-like state change, StopPolling or
 * Dispose clears the poll flag, unhooks the handler and cancels and discards the token source,
 * which ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using DraveBex.Cutting;
using Xamarin.Forms;
using DraveBex.BluetoothLE;
using DraveBex.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraveBex.ViewModels.Controls
{
    public partial class LoadMatViewModel : ViewModelBase, IDisposable
    {

        #region Private data

        private readonly ICutJobManager cutJobManager;
        private readonly ISRTBluetoothManager btManager;

        #endregion

        #region Backing fields
        private bool disposedValue;
        /// <summary>
        /// Set while a poll loop should run. It keeps StartPolling from launching a second loop and
        /// is one of the loop's two exit conditions.
        /// </summary>
        private bool poll;
        /// <summary>
        /// Each start creates a new source. StopPolling cancels, disposes and nulls it, and
        /// PollToolType reads it for every send and read.
        /// </summary>
        private CancellationTokenSource tokenSource;


        /// <summary>
        /// The toolkit generates a public CurrentMatDetectionStatus property with change
        /// notification from this field. PollToolType and DeviceStateChanged write it.
        /// </summary>
        [ObservableProperty]
        private MatOrMediaDetectionStatus currentMatDetectionStatus;

        #endregion

        #region Constructors
        public LoadMatViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.cutJobManager = cutJobManager;
            this.btManager = btManager;
            StartPolling();
        }
        #endregion

        #region Public methods

        public void StartPolling()
        {
            ISRTBluetoothDevice activeDevice = btManager.getActiveDevice();
            // A second call while polling does nothing. A device that is not Connected is never
            // polled, so the status keeps its previous value.
            if (!poll && activeDevice.GetState() == BluetoothState.Connected)
            {
                poll = true;

                // Subscribing before the loop starts lets a disconnect stop polling.
                // DeviceStateChanged and StopPolling remove this handler again.
                activeDevice.StateChanged += DeviceStateChanged;
                activeDevice.Sync();

                // Disposing the previous source before replacing it keeps a restart from leaving
                // the old one undisposed.
                tokenSource?.Dispose();
                tokenSource = new CancellationTokenSource();
                // PollLoop returns a Task, so StartNew yields a Task<Task>, and that result is not
                // awaited here.
                Task.Factory.StartNew(PollLoop, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        async Task PollLoop()
        {
            // Reads the token once. If the source is already gone, a pre-cancelled token makes the
            // loop end after a single pass.
            CancellationToken token = tokenSource?.Token ?? new CancellationToken(true);
            do
            {
                try
                {
                    await PollToolType();

                    // Cancelling the token cuts this wait short with OperationCanceledException.
                    await Task.Delay(500, token); //poll at 2Hz. 1/2 of tools current delay. Device needs time to setup GPIO after connection / etc
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Suppress so
                }
            } while (poll && !token.IsCancellationRequested);
        }

        /// <summary>
        /// Retrieves the tool type
        /// </summary>        
        public async Task PollToolType()
        {
            // Exceptions from sending or reading are swallowed. The status stays unchanged, and
            // the loop tries again on its next pass.
            try
        {
            // ESC 5 = Retrieve mate detection status
            byte[] sentBytes = Encoding.ASCII.GetBytes("\u001b" + "5");
            // The send and the read both use the shared token, so StopPolling also aborts an
            // exchange that is in progress.
            bool success = await btManager.getActiveDevice().SendData(sentBytes, true, tokenSource.Token);

            if (success)
            {
                // Trailing 0x03 characters are stripped before parsing. For example, "2" followed
                // by 0x03 becomes "2" and parses to 2.
                string response = (await btManager.getActiveDevice().ReadAsync(tokenSource.Token)).TrimEnd('\u0003');
                // A reply that is not an integer leaves the status as it was.
                if (response != null && int.TryParse(response, out int result))
                {
                    switch (result)
                    {
                        case 0:
                            CurrentMatDetectionStatus = MatOrMediaDetectionStatus.MatDetected;
                            return;
                        case 2:
                            CurrentMatDetectionStatus = MatOrMediaDetectionStatus.MatNotDetected;
                            return;
                        // Any other integer, such as 1, is treated as detection still in progress.
                        default:
                            CurrentMatDetectionStatus = MatOrMediaDetectionStatus.DetectingMat;
                            return;
                    }
                }
            }
            }
            catch (Exception) //Swallow read exceptions.
            {
            }
        }

        #endregion

        #region  Model Changed events

        protected void DeviceStateChanged(object sender, BluetoothState state)
        {
            // Only events from the device that is active now change the status. A handler still
            // attached to an earlier device is removed the next time it fires.
            if (sender == btManager.getActiveDevice())
            {
                switch (state)
                {
                    // Any state other than an established connection resets the status and stops
                    // polling. Connected is not handled here, so polling resumes only through
                    // another StartPolling call.
                    case BluetoothState.Disconnecting:
                    case BluetoothState.Disconnected:
                    case BluetoothState.PairingFailure:
                    case BluetoothState.IncompatibleDevice:
                    case BluetoothState.DetectingSoftwareFeatures:
                    case BluetoothState.Connecting:
                        CurrentMatDetectionStatus = MatOrMediaDetectionStatus.DetectingMat;
                        StopPolling();
                        break;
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
            // Unhooks from whichever device is active now. DeviceStateChanged removes the handler
            // from any previous device when that device next raises the event.
            btManager.getActiveDevice().StateChanged -= DeviceStateChanged;
            if (tokenSource != null)
            {
                // Cancelling wakes the loop's delay. Nulling the field makes the next StartPolling
                // build a fresh source.
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = null;
            }
        }
        #endregion
        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls stop polling only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    StopPolling();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
