/*
 * Declares the Bluetooth contracts the app works with: a permission check, a manager and a device.
 * The manager scans, lists devices, picks an active device by name, connects to it and sends GPGL
 * jobs to it. The device connects, sends bytes or streams and reports its state and signal
 * strength.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;

namespace DraveBex.BluetoothLE
{
    public interface IBluetoothPermission
    {
        /// <summary>
        /// CheckStatusAsync and RequestAsync both report the outcome as Xamarin.Essentials'
        /// PermissionStatus.
        /// </summary>
        System.Threading.Tasks.Task<PermissionStatus> CheckStatusAsync();
        System.Threading.Tasks.Task<PermissionStatus> RequestAsync();

        bool ShouldShowRationale();
    }

    public enum ManagerStatusUpdate
    {
        ScanStarted,
        ScanStopped
    }
    /// <summary>
    /// Passed, together with the manager, to the callback of enableAndRun.
    /// </summary>
    public enum StateChangeResult
    {
        Ok,
        Canceled,
        UserActionRequired,
        Error
    }

    public interface ISRTBluetoothManager
    {
        event EventHandler<DeviceFoundEventArgs> DeviceFound;
        event EventHandler<ManagerStatusUpdatedEventArgs> StatusUpdated;

        System.Threading.Tasks.Task<bool> isSupported();
        bool isEnabled();
        bool tryToStartScan();
        void enableAndRun(Action<ISRTBluetoothManager, StateChangeResult> action);
        /// <summary>
        /// Each entry pairs a device with an int.
        /// </summary>
        ObservableCollection<(ISRTBluetoothDevice, int)> getDevices();
        bool setActiveDevice(string name);
        ISRTBluetoothDevice getActiveDevice();
        bool connectToActiveDevice();
        /// <summary>
        /// Sends job via GPGL string
        /// </summary>
        bool sendJobToActiveDevice(string GPGL);
        string getJobState();

        void ClearDevices();
        bool foundDevices();
        /// <summary>
        /// Both methods take a caller's list of strings; only retrieve reports success.
        /// </summary>
        bool retrieveKnownDevices(IList<string> bag);
        void saveKnownDevices(IList<string> bag);
        void StopScan();
        void ClearActiveDevice();
        /// <summary>
        /// The argument may be left out, which passes null.
        /// </summary>
        void SaveLastConnectedDevice(ISRTBluetoothDevice lastDevice = null);
        ISRTBluetoothDevice GetLastConnectedDevice();
    }


    public interface ISRTBluetoothDevice
    {
        event EventHandler<BluetoothState> StateChanged;
        /// <summary>
        /// The token is optional and defaults to none.
        /// </summary>
        System.Threading.Tasks.ValueTask<string> ReadAsync(System.Threading.CancellationToken cancellationToken = default);
        string Name { get; }
        bool DataAvailable { get; }
        int MaximumWriteValueLength { get; set; }
        bool IsConnected { get; }
        void StopSend();
        /// <summary>
        /// SendData waits for ready unless told not to, and its token is optional; SendStream
        /// reports progress as a double and must be given a token.
        /// </summary>
        System.Threading.Tasks.Task<bool> SendData(byte[] Data, bool waitForReady = true, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<bool> SendStream(System.IO.Stream stream, IProgress<double> progress, System.Threading.CancellationToken cancellation);
        bool TryConnect();
        void Sync();
        void Disconnect();
        BluetoothState GetState();
        string GetStateString();
        BluetoothSignalStrength GetSignalStrength();
        string GetSignalStrengthRaw();
        string GetSignalStrengthString();
        string LastErrorText();
        string UID { get; }
    }
}
