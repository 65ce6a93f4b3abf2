/*
 * Android BLE side of the device manager. A scan started by tryToStartScan reports each result
 * through leScanCallback to deviceFound, which passes it on the main thread to AddDevice.
 * AddDevice keeps only LE devices whose name contains CAMEO, CURIO or Portrait, once per address,
 * in the shared Devices list, and a one-shot timer ends each scan after 10 seconds. Static entry
 * points, reached from the activity and a bond-state receiver, find the live instance through
 * DependencyService and forward enable-Bluetooth results and bond changes to it. The receiver is
 * unregistered while the activity is paused and registered again on resume.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using DraveBex;
using DraveBex.BluetoothLE;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DraveBex.Droid
{
    /// <summary>
    /// Receives the bond-state broadcasts for the filter set in RegisterBroadcastReceiver and
    /// forwards the device to the static handler, which reaches the manager instance.
    /// </summary>
    [BroadcastReceiverAttribute(Enabled = true)]
    class BTBroadcastReceiver : BroadcastReceiver
	{
        public override void OnReceive(Context context, Intent intent)
        {
			BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            BRADETOBluetoothManager.OnBondStateChanged(device);
        }
    }

    class BRADETOBluetoothManager : BRADETOBluetoothManagerBase, ISRTBluetoothManager, IDisposable
    {
        /// <summary>
        /// Request code for the system enable-Bluetooth dialog; OnActivityResult acts only on
        /// results that carry this code.
        /// </summary>
        public const int RequestBluetoothActivation = 2;
        public event EventHandler<ISRTBluetoothDevice> devicesListUpdated;
        private readonly System.Timers.Timer stopTimer;

        /// <summary>
        /// In milliseconds, so each scan stops itself 10 seconds after it starts or restarts.
        /// </summary>
        double scanTimeout = 10000.0;

        private BluetoothManager _bluetoothManager;
        private BluetoothAdapter _Adapter;
        leScanCallback ScanningCallback;
        /// <summary>
        /// Each entry pairs a wrapped device with the signal strength it had when first added.
        /// Devices found by scanning are added on the main thread.
        /// </summary>
        ObservableCollection<(ISRTBluetoothDevice, int)> Devices = new ObservableCollection<(ISRTBluetoothDevice, int)>();
        BluetoothLeScanner BLEScanner;
        
        bool supported;

        /// <summary>
        /// Action waiting for the answer to the enable-Bluetooth dialog; null when nothing is
        /// waiting.
        /// </summary>
        Action<ISRTBluetoothManager, StateChangeResult> bluetoothEnabledAction = null;
        BTBroadcastReceiver broadcastReceiver;
        bool broadcastReceiverRegistered = false;
        /// <summary>
        /// Set by AddDevice for any device, even one the name filter drops, and cleared when a scan
        /// starts.
        /// </summary>
        bool found_devices = false;

        public BRADETOBluetoothManager()
        {
            // Created even without BLE support, because setActiveDevice and Dispose use it in
            // every case. It is wired to StopScan only when BLE exists.
            stopTimer = new System.Timers.Timer(scanTimeout);

            var context = Android.App.Application.Context;

            if (context.PackageManager.HasSystemFeature("android.hardware.bluetooth_le"))
            {
                supported = true;
                _bluetoothManager = (BluetoothManager)context.GetSystemService("bluetooth");
                _Adapter = _bluetoothManager.Adapter;                      // get BluetoothAdapter for e.g. scanning
                BLEScanner = _Adapter.BluetoothLeScanner;

                // One-shot: the timer fires once per Start, and tryToStartScan starts it again for
                // each scan.
                stopTimer.AutoReset = false;
                stopTimer.Elapsed += StopTimer_Elapsed;
            }
        }

        // Automatically stop scan after some time elapsed
        private void StopTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread, which is why StopScan posts its status update to the main
            // thread.
            StopScan();
        }

        public Task<bool> isSupported()
        {
            return Task.FromResult<bool>(supported);
        }

        public ObservableCollection<(ISRTBluetoothDevice, int)> getDevices()
        {
            return Devices;
        }

        public void ClearDevices()
        {
            Devices.Clear();
        }

        public string getJobState()
        {
            return "";
        }

        public bool sendJobToActiveDevice(string Data)
        {
            return false;
        }

        public bool tryToStartScan()
        {
            // The scanner can be null while Bluetooth is off, so it is fetched again here in case
            // Bluetooth has been enabled since. If it is still null, no scan starts.
            if (BLEScanner == null)
            {
                BLEScanner = _Adapter.BluetoothLeScanner;
                if (BLEScanner == null)
                    return false;
            }
            // Stops the scan tied to the previous callback before replacing it, so results from an
            // earlier scan do not keep arriving alongside the new one.
            if (ScanningCallback != null)
            {
                try
                {
                    BLEScanner.StopScan(ScanningCallback);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
            ScanningCallback = new leScanCallback();
            ScanningCallback.DeviceFound += deviceFound;

            try
            {
                found_devices = false;
                var settings_builder = new ScanSettings.Builder();
                // Fastest scan mode, every advertisement reported, and aggressive matching that
                // reports a device after fewer sightings.
                settings_builder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency);
                settings_builder.SetCallbackType(ScanCallbackType.AllMatches);
                settings_builder.SetMatchMode(Android.Bluetooth.LE.BluetoothScanMatchMode.Aggressive);
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    // From API 26, non-legacy scanning also reports extended advertisements, not
                    // only legacy ones.
                    settings_builder.SetLegacy(false);
                }

                // No filter is given, so every nearby device is reported and the name check in
                // AddDevice does the filtering.
                List<ScanFilter> filter_list = null;
                BLEScanner.StartScan(filter_list, settings_builder.Build(), ScanningCallback);
                OnStatusUpdated(ManagerStatusUpdate.ScanStarted);
            }
            catch (Exception ex)
            {
                // A failed start leaves the timer untouched, so no stop is scheduled for this
                // attempt.
                return false;
            }

            // Stopping first resets the countdown, so a restarted scan gets a full 10 seconds.
            stopTimer.Stop();
            stopTimer.Start();

            return true;
        }

        /// <summary>
        /// The activity must forward its results here. The manager is looked up through
        /// DependencyService, and the call is skipped when a different implementation is
        /// registered.
        /// </summary>
        internal static void OnActivityResult(int requestCode, Result resultCode)
        {
            if (requestCode == RequestBluetoothActivation)
            {
                ISRTBluetoothManager manager = DependencyService.Get<ISRTBluetoothManager>();
                BRADETOBluetoothManager specific_manager = manager as BRADETOBluetoothManager;
                specific_manager?.OnActivityResult(resultCode);
            }
        }

        void OnActivityResult(Result resultCode)
        {
            // The stored action is called once and then cleared, so a later dialog result cannot
            // run it again.
            if (bluetoothEnabledAction != null)
            {
                if (resultCode == Result.Ok)
                {
                    bluetoothEnabledAction(this, StateChangeResult.Ok);
                }
                else
                {
                    bluetoothEnabledAction(this, StateChangeResult.Canceled);
                }
                bluetoothEnabledAction = null;
            }
        }

        internal static void OnBondStateChanged(BluetoothDevice device)
        {
            // Bonding is an in-between state, so only the end of a pairing attempt, bonded or not,
            // is passed on.
            if (device.BondState != Bond.Bonding)
            {
                ISRTBluetoothManager manager = DependencyService.Get<ISRTBluetoothManager>();
                BRADETOBluetoothManager specific_manager = manager as BRADETOBluetoothManager;
                specific_manager?.OnDeviceBondStateChanged(device);
            }
        }

        /// <summary>
        /// Matches the device's hardware address against the listed devices and updates only the
        /// first match; unlisted devices are ignored. A connected device whose bond changes is
        /// marked disconnected.
        /// </summary>
        void OnDeviceBondStateChanged(BluetoothDevice device)
        {
            foreach (var entry in Devices)
            {
                ISRTBluetoothDevice d = entry.Item1;
                if (device.Address == d.UID)
                {
                    BluetoothState state = d.GetState();
                    if (state == BluetoothState.Connected)
                    {
                        BRADETOBluetoothDevice bradetoDevice = d as BRADETOBluetoothDevice;
                        bradetoDevice.SetState(BluetoothState.Disconnected);
                    }
                    else if (state == BluetoothState.Bonding)
                    {
                        // Pairing has ended: the link is ready once bonded.
                        BRADETOBluetoothDevice bradetoDevice = d as BRADETOBluetoothDevice;
                        bradetoDevice.SetState(device.BondState == Bond.Bonded ? BluetoothState.Connected : BluetoothState.Disconnected);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from saved addresses: the first saved address that yields an accepted
        /// device becomes active, then all bonded devices are added. Known devices enter with
        /// signal 0 and raise no found event. Returns false only when there is no adapter.
        /// </summary>
        [Obsolete]
        public bool retrieveKnownDevices(IList<string> bag)
        {
            activeDevice = null;
            if (_Adapter == null)
                return false;

            foreach (string uid in bag)
            {
                try
                {
                    // A malformed address makes GetRemoteDevice throw IllegalArgumentException,
                    // which is swallowed so the remaining addresses are still tried.
                    BluetoothDevice device = _Adapter.GetRemoteDevice(uid);
                    if (device.Type == BluetoothDeviceType.Le)
                    {
                        BRADETOBluetoothDevice wrappedDevice = AddDevice(device, 0, false);
                        // AddDevice returns null for a device whose name does not match, so a
                        // later saved address can still become active.
                        if(activeDevice == null)
                        {
                            activeDevice = wrappedDevice;
                        }
                    }
                }
                catch (Java.Lang.IllegalArgumentException ex) { }
            }

            // Check bonded devices.
            foreach (BluetoothDevice device in _Adapter.BondedDevices)
            {
                // Bonded devices pass through the same name filter and duplicate check, so one
                // already added from the saved addresses is not listed twice.
                AddDevice(device, 0, false);
            }
            return true;
        }

        public void saveKnownDevices(IList<string> bag)
        {
            if (activeDevice != null)
            {
                // Putting the active address first makes retrieveKnownDevices choose it as active
                // on the next start, as long as the bag keeps that order.
                bag.Insert(0, activeDevice.UID);
            }
        }

        #region private
        /// <summary>
        /// Example: an LE device named "Curio-7" passes the filter, while one named "Speaker" or
        /// one with no name gives null. A device already listed under the same address is returned
        /// as it is and keeps its first signal strength.
        /// </summary>
        BRADETOBluetoothDevice AddDevice(BluetoothDevice device, int rssi, bool found)
        {
            // Set before the filter, so any device seen counts, whether it matches or not.
            found_devices = true;
            // S0 Check for compatible devices
            if (
                 device.Type == BluetoothDeviceType.Le &&
                 device.Name != null &&
                 (device.Name.Contains("CAMEO", StringComparison.OrdinalIgnoreCase) ||
                  device.Name.Contains("CURIO", StringComparison.OrdinalIgnoreCase) ||
                  device.Name.Contains("Portrait", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var entry in Devices)
                {
                    ISRTBluetoothDevice d = entry.Item1;
                    if (d.UID == device.Address)
                        return (BRADETOBluetoothDevice)d;
                }

                var d_manager = new BRADETOBluetoothDevice(device);

                // Scan results are added on the main thread together with the found event, while
                // known devices are added directly on the calling thread with no event. The new
                // wrapper is returned before the posted add has run.
                if (found)
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Devices.Add((d_manager, rssi));
                        OnDeviceFound(d_manager, rssi);
                    });

                else
                    Devices.Add((d_manager, rssi));

                return d_manager;
            }
            return null;
        }
        #endregion

        #region leScanCallback
        private void deviceFound(object sender, ScanResult result)
        {
            // On the main thread, where Devices is changed, so the check for a listed device and the add go together.
            MainThread.BeginInvokeOnMainThread(() => AddDevice(result.Device, result.Rssi, true));
        }
        #endregion //leScanCallback

        #region IBluetoothManager
        /// <summary>
        /// Stops the scan first so no more devices arrive during the choice. The first listed
        /// device whose name matches exactly becomes active; if none matches, the active device
        /// stays as it was and false is returned.
        /// </summary>
        public bool setActiveDevice(string Name)
        {
            stopTimer.Stop();
            StopScan();
            foreach (var entry in Devices)
            {
                ISRTBluetoothDevice i = entry.Item1;
                if (i.Name == Name)
                {
                    activeDevice = i;
                    return true;
                }
            }
            return false;
        }

        public void StopScan()
        {
            try
            {
                // Posted to the main thread because StopScan is also called from the timer thread.
                // The status is sent even if stopping the scanner then fails.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnStatusUpdated(ManagerStatusUpdate.ScanStopped);
                });
                
                if(BLEScanner != null)
                    BLEScanner.StopScan(ScanningCallback);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }
        #endregion //IBluetoothManager

        /// <summary>
        /// Creates the receiver once and registers it with the application context. It subscribes
        /// to activity state changes only when registration succeeds, and those changes later pause
        /// and resume the registration.
        /// </summary>
        internal static bool RegisterBroadcastReceiver()
        {
            ISRTBluetoothManager manager = DependencyService.Get<ISRTBluetoothManager>();
            BRADETOBluetoothManager specific_manager = manager as BRADETOBluetoothManager;

            if (specific_manager != null)
            {
                if(specific_manager.broadcastReceiver == null)
                {
                    specific_manager.broadcastReceiver = new BTBroadcastReceiver();
                }
                if (specific_manager.RegisterBroadcastReceiver(Android.App.Application.Context))
                {
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.ActivityStateChanged += specific_manager.OnActivityStateChanged;
                    return true;
                }

            }
            return false;
        }

        bool RegisterBroadcastReceiver(Context context)
        {
            // The flag keeps the receiver from being registered twice, and a receiver that is
            // already registered counts as success.
            if (!broadcastReceiverRegistered)
            {
                try
                {
                    context.RegisterReceiver(broadcastReceiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));
                    broadcastReceiverRegistered = true;
                    return true;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        void OnActivityStateChanged(object sender, ActivityEventArgs e)
        {
            if (broadcastReceiver == null)
            {
                return;
            }

            // Unregistering on pause means bond changes are tracked only while the activity is in
            // the foreground.
            if (e.Event == ActivityEvent.Paused)
            {
                if (broadcastReceiverRegistered)
                {
                    // Cleared before unregistering, so that after a failed unregister the Resumed
                    // branch still registers the receiver again.
                    broadcastReceiverRegistered = false;
                    try
                    {
                        Android.App.Application.Context.UnregisterReceiver(broadcastReceiver);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else if (e.Event == ActivityEvent.Resumed)
            {
                RegisterBroadcastReceiver(Android.App.Application.Context);
            }
        }

        /// <summary>
        /// True once any device has been seen since the last scan started, even one the name filter
        /// dropped.
        /// </summary>
        public bool foundDevices()
        {
            return found_devices;
        }

        public bool isEnabled()
        {
            // Also false on a device without BLE, because the adapter is then never set.
            return _Adapter != null && _Adapter.IsEnabled;
        }

        public void enableAndRun(Action<ISRTBluetoothManager, StateChangeResult> action)
        {
            if (isEnabled())
            {
                action(this, StateChangeResult.Ok);
            }
            else
            {
                // Only the last action is kept, so a second call before the dialog answers
                // replaces the first. The answer returns through the static OnActivityResult with
                // request code 2.
                bluetoothEnabledAction = action;
                Intent intent = new Intent(BluetoothAdapter.ActionRequestEnable);
                CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, RequestBluetoothActivation);
            }
        }

        /// <summary>
        /// Disposes only the timer; a running scan and a registered receiver are left as they are.
        /// </summary>
        public void Dispose()
        {
            stopTimer.Dispose();
        }
    }
}
