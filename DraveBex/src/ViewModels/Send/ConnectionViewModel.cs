/*
 * Makes the automatic Bluetooth connection attempt made before a cut, and either hands control to
 * the subclass on success or opens the Bluetooth device screen. Connect starts the subclass's
 * OnConnection unless an attempt is already marked in progress, and subclasses call TryConnect.
 * TryConnect checks settings, adapter state and permissions, restores the last connected cutter,
 * and connects only when that device's cutter spec matches the active cut job. The result arrives
 * later through Device_StateChanged, which runs OnConnected or OnConnectionFailed on the main
 * thread. The leaving flag stops further attempts once navigation has started, and OnComeBack
 * clears it.
 */
using CommunityToolkit.Mvvm.Input;
using DraveBex.BluetoothLE;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Settings;
using DraveBex.ViewModels.BluetoothLE;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Send
{
    internal abstract partial class ConnectionViewModel : ViewModelBase, IDisposable
    {
        protected readonly ICutJobManager cutJobManager;
        protected readonly ISettings settings;
        protected readonly ISRTBluetoothManager btManager;

        /// <summary>
        /// Passed to the Bluetooth screen when connection fails; when the derived constructor omits
        /// it, the compiler fills in the caller's member name.
        /// </summary>
        private readonly string nextViewModel;
        private bool isConnecting;
        private ISRTBluetoothDevice selectedDevice;
        /// <summary>
        /// Set once navigation away has begun so that TryConnect returns early instead of
        /// navigating a second time.
        /// </summary>
        private bool leaving;

        public bool IsConnecting
        {
            get => isConnecting;
            set => SetProperty(ref isConnecting, value);
        }

        protected abstract Task OnConnection();
        protected abstract void OnConnected();



        public ConnectionViewModel(ICutJobManager cutJobManager, ISettings settings, ISRTBluetoothManager btManager, [CallerMemberName] string nextViewModel = null)
        {
            this.cutJobManager = cutJobManager;
            this.settings = settings;
            this.btManager = btManager;
            this.nextViewModel = nextViewModel;
        }

        /// <summary>
        /// The toolkit turns this into a generated command; it returns a completed task while
        /// IsConnecting is true, so repeated taps during an attempt do nothing.
        /// </summary>
        [RelayCommand]
        private Task Connect()
        {
            return IsConnecting ? Task.CompletedTask : OnConnection();
        }

        /// <summary>
        /// Sets leaving before navigating so that a TryConnect arriving in the meantime returns
        /// immediately.
        /// </summary>
        protected Task OnConnectionFailed()
        {
            leaving = true;
            return NavigationService.NavigateToAsync<BluetoothLEViewModel>(nextViewModel, setMainPage: false);
        }

        protected async Task TryConnect()
        {
            if (leaving)
                return;

            // If auto connect is disabled, push the next VM.
            if (settings.AutoConnect == false)
            {
                await OnConnectionFailed();
                IsConnecting = false;
                return;
            }

            // If Bluetooth is disabled, push the next VM.
            if (btManager.isEnabled() == false)
            {
                await OnConnectionFailed();
                IsConnecting = false;
                return;
            }

            // The following is Android 12 specific
            if (!await VerifyBluetoothPermsAndroid12().ConfigureAwait(true))
                return;

            // We've got BT permission - go ahead
            btManager.retrieveKnownDevices(settings.KnownBTDevices);

            // Restores the last connected cutter from settings as the active device;
            // getActiveDevice returns null if that fails to yield a device.
            btManager.setActiveDevice(settings.LastConnectedCutter);

            ISRTBluetoothDevice activeDev = btManager.getActiveDevice();
            Firmware firmware = (activeDev != null) ? new Firmware(activeDev, settings) : null;

            // A firmware version check being required counts as a failed auto-connect and falls
            // through to the Bluetooth screen.
            if (activeDev != null && (firmware.VersionCheckIsRequired == false))
            {
                var deviceSpec = CutterSpec.CreateFromDeviceName(activeDev.Name);

                // Is the cutter spec for the device the same as the spec for the current cut job?
                if (deviceSpec != null && deviceSpec.CutterSpecID == cutJobManager.ActiveCutJob.GetCutter.CutterSpecID)
                {
                    // Device is a match    

                    IsConnecting = true;


                    // Drops the handler from any previously tracked device so one device never
                    // raises events into two stale subscriptions.
                    if (selectedDevice != null)
                    {
                        selectedDevice.StateChanged -= Device_StateChanged;
                    }
                    selectedDevice = activeDev;
                    activeDev.StateChanged += Device_StateChanged;

                    // True means the connection is still in progress; the result arrives through
                    // Device_StateChanged, so this method leaves IsConnecting true and returns.
                    if (btManager.connectToActiveDevice())
                    {
                        // Wait for connection/bonding to complete - if successful, OnConnected() will show the next VM
                        return;
                    }
                    // The connect call was refused, so the handler is removed before falling
                    // through to the failure path.
                    activeDev.StateChanged -= Device_StateChanged;
                }
            }

            // None found or not connected
            await OnConnectionFailed();
            IsConnecting = false;
        }

        /// <summary>
        /// Events from any device other than the active one simply unsubscribe that device.
        /// </summary>
        protected void Device_StateChanged(object sender, BluetoothState state)
        {
            if (sender == btManager.getActiveDevice())
            {
                switch (state)
                {
                    // Transient states return before the unsubscribe at the end of this method, so
                    // the handler stays attached for the final state.
                    case BluetoothState.New:
                    case BluetoothState.Connecting:
                    case BluetoothState.Bonding:
                        return;
                    case BluetoothState.Error:
                    case BluetoothState.Disconnecting:
                    case BluetoothState.ConnectionFailed:
                    case BluetoothState.Disconnected:
                    case BluetoothState.UnknownError:
                    case BluetoothState.DeviceDisconnected:
                    case BluetoothState.DeviceDisconnectedOutOfRange:
                        // Failure handling is posted to the main thread because navigation and
                        // property changes must not run on the Bluetooth callback thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await OnConnectionFailed();
                            IsConnecting = false;
                        });

                        break;
                    case BluetoothState.Connected:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // leaving is set before OnConnected so that a retry during the
                            // transition is ignored; if OnConnected throws, it is cleared and the
                            // exception rethrown.
                            leaving = true;
                            try
                            {
                                OnConnected();

                            }
                            catch (Exception)
                            {
                                leaving = false;
                                throw;
                            }
                            IsConnecting = false;
                        });

                        break;
                }
                // Reached for failure, Connected and any unlisted state, so one attempt produces
                // at most one outcome.
                btManager.getActiveDevice().StateChanged -= Device_StateChanged;
            }
            else
            {
                ((ISRTBluetoothDevice)sender).StateChanged -= Device_StateChanged;
            }
        }

        /// <summary>
        /// Clears leaving when the user returns to this view, allowing a new connection attempt.
        /// </summary>
        public override void OnComeBack()
        {
            leaving = false;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the state handler is removed on dispose; unlike ConnectedViewModel, this class does
        /// not disconnect the device.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (selectedDevice != null)
                    {
                        selectedDevice.StateChanged -= Device_StateChanged;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
