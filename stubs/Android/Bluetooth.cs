// Stand-in for Android.Bluetooth and Android.Bluetooth.LE of Mono.Android: the phone's Bluetooth
// radio. The devices on the air are the simulated cutters of Simulation/ (names from the
// DRAVEBEX_BT_CUTTERS setting). GATT callbacks come on a thread of their own for each connection
// (Android's binder thread), in the order the remote side produced them; scan results on another.
// DRAVEBEX_BT_ENABLED=0 starts the phone with Bluetooth off.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Bluetooth.LE;
using Android.Content;
using CutterSimulation;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattStatus { Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, InsufficientAuthentication = 5, RequestNotSupported = 6, InvalidOffset = 7, InvalidAttributeLength = 13, InsufficientEncryption = 15, ConnectionCongested = 143, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }
    public enum GattConnectionPriority { Balanced = 0, High = 1, LowPower = 2 }
    public enum BluetoothTransports { Auto = 0, Bredr = 1, Le = 2 }
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();

        internal BluetoothAdapter()
        {
            IsEnabled = Environment.GetEnvironmentVariable("DRAVEBEX_BT_ENABLED") != "0";
        }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Turns the radio on at once and broadcasts nothing, whereas Android passes through a
        /// turning-on state and sends ACTION_STATE_CHANGED.
        /// </summary>
        internal void Enable() => IsEnabled = true;

        /// <summary>Null while Bluetooth is off, as on the phone.</summary>
        public BluetoothLeScanner BluetoothLeScanner => IsEnabled ? scanner : null;

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$"))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            return Air.Find(address)?.Device ?? new BluetoothDevice(address, null);
        }

        public ICollection<BluetoothDevice> BondedDevices =>
            IsEnabled ? Air.Cutters.Where(c => c.Bond == Bond.Bonded).Select(c => c.Device).ToList() : new List<BluetoothDevice>();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

        internal readonly SimulatedCutter Cutter;

        internal BluetoothDevice(string address, SimulatedCutter cutter)
        {
            Address = address;
            Cutter = cutter;
        }

        public string Address { get; }
        public string Name => Cutter?.Name;
        public BluetoothDeviceType Type => Cutter != null ? BluetoothDeviceType.Le : BluetoothDeviceType.Unknown;
        public Bond BondState => Cutter?.Bond ?? Bond.None;

        public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;
        public override int GetHashCode() => Address.GetHashCode();
        public override string ToString() => Address;

        const int ConnectionSetupMs = 50;

        /// <summary>
        /// Opens a GATT link; the cutter on the air at this address answers once the radio has set the link
        /// up, as on the phone well after this returns (null while Bluetooth is off). With none on the air
        /// nothing answers: the phone keeps waiting until the app gives up.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            if (!Phone.BluetoothManager.Adapter.IsEnabled)
                return null;
            var gatt = new BluetoothGatt(this, callback);
            // autoConnect and transport are ignored: the link is tried once, after
            // ConnectionSetupMs, and never again if no cutter is at the address then. On Android,
            // autoConnect true keeps waiting and connects whenever the device comes into range.
            gatt.Post(() =>
            {
                Thread.Sleep(ConnectionSetupMs);
                var cutter = Air.Find(Address);
                if (gatt.Cancelled || cutter == null) return;
                cutter.Accept(gatt);
                callback.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected);
            });
            return gatt;
        }

        /// <summary>Pairs: the system broadcasts Bonding, the user accepts the pairing, then Bonded.</summary>
        public bool CreateBond()
        {
            if (Cutter == null || Cutter.Bond != Bond.None)
                return false;
            SetBond(Bond.Bonding);
            Phone.RunOnMain(() => SetBond(Bond.Bonded)); // after the Bonding broadcast is delivered
            return true;
        }

        void SetBond(Bond bond)
        {
            Cutter.Bond = bond;
            Android.App.Application.Context.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this).PutExtra(ExtraBondState, (int)bond));
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnPhyRead(BluetoothGatt gatt, ScanSettingsPhy txPhy, ScanSettingsPhy rxPhy, GattStatus status) { }
        public virtual void OnPhyUpdate(BluetoothGatt gatt, ScanSettingsPhy txPhy, ScanSettingsPhy rxPhy, GattStatus status) { }
    }

    /// <summary>
    /// The phone's end of a GATT link. Requests are refused (false) without a connection; their
    /// answers come back through the callback on the link's own thread, none after the link is gone.
    /// </summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        readonly BluetoothGattCallback callback;
        readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();
        List<BluetoothGattService> services;
        SimulatedCutter cutter; // the cutter that took the link
        volatile bool connected;
        internal volatile bool Cancelled; // given up before the link was set up

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
            new Thread(() => { foreach (var call in calls.GetConsumingEnumerable()) call(); })
            { IsBackground = true, Name = "BluetoothGatt " + device.Address }.Start();
        }

        public BluetoothDevice Device { get; }
        internal int Mtu { get; private set; } = 23;

        internal void Post(Action call)
        {
            try { calls.Add(call); } catch (InvalidOperationException) { } // closed: no more callbacks
        }

        // Called by the cutter on the link's thread.
        internal void Connected(SimulatedCutter cutter)
        {
            this.cutter = cutter;
            connected = true;
        }

        internal void DroppedByPeer()
        {
            if (!connected) return;
            connected = false;
            Post(() => callback.OnConnectionStateChange(this, (GattStatus)19, ProfileState.Disconnected)); // 19: remote user terminated
        }

        internal void Indicate(Guid characteristic, byte[] value)
        {
            var c = GetService(UUID.FromString(SimulatedCutter.ServiceUuid))?.Characteristics.FirstOrDefault(x => x.Guid == characteristic);
            if (c == null || !connected) return;
            c.SetValue(value);
            callback.OnCharacteristicChanged(this, c);
        }

        public bool ReadRemoteRssi()
        {
            if (!connected) return false;
            Post(() => callback.OnReadRemoteRssi(this, cutter.Rssi, GattStatus.Success));
            return true;
        }

        public bool RequestConnectionPriority(GattConnectionPriority priority) => connected;

        public bool RequestMtu(int mtu)
        {
            if (!connected) return false;
            Post(() => { if (!connected) return; Mtu = Math.Min(mtu, SimulatedCutter.MaxMtu); callback.OnMtuChanged(this, Mtu, GattStatus.Success); });
            return true;
        }

        public bool DiscoverServices()
        {
            if (!connected) return false;
            Post(() => { if (!connected) return; services = cutter.Services(); callback.OnServicesDiscovered(this, GattStatus.Success); });
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => services?.FirstOrDefault(s => s.Uuid.Equals(uuid));

        /// <summary>
        /// Records nothing. On Android, changes reach OnCharacteristicChanged only for
        /// characteristics registered here, but in this stub Indicate delivers them whether or not
        /// this was called.
        /// </summary>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => connected;

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var value = descriptor.GetValue();
            if (!connected || value == null) return false;
            Post(() =>
            {
                cutter.DescriptorWritten(this, descriptor.Characteristic.Guid, value);
                callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        /// <summary>Sends the characteristic's value; the cutter's indications for it come before the write's answer.</summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.GetValue();
            // Requests queue on the link's thread, so several can be outstanding at once and each
            // gets true. Android refuses (false) a new GATT request while an earlier one still
            // awaits its callback.
            if (!connected || value == null) return false;
            Post(() =>
            {
                if (!connected) return;
                cutter.Received(this, characteristic.Guid, value);
                callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
            return true;
        }

        public void Disconnect()
        {
            Cancelled = true;
            if (!connected) return;
            connected = false;
            cutter.Drop(this);
            Post(() => callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close()
        {
            Cancelled = true;
            if (connected)
            {
                connected = false;
                cutter.Drop(this);
            }
            calls.CompleteAdding();
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(string uuid, params BluetoothGattCharacteristic[] characteristics)
        {
            Uuid = UUID.FromString(uuid);
            Characteristics = characteristics;
        }

        public UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value;

        internal BluetoothGattCharacteristic(string uuid, params BluetoothGattDescriptor[] descriptors)
        {
            Guid = Guid.Parse(uuid);
            Uuid = UUID.FromString(uuid);
            Descriptors = descriptors;
            foreach (var d in descriptors) d.Characteristic = this;
        }

        internal Guid Guid { get; }
        public UUID Uuid { get; }
        public IList<BluetoothGattDescriptor> Descriptors { get; }

        public bool SetValue(byte[] value) { this.value = (byte[])value?.Clone(); return true; }
        public byte[] GetValue() => (byte[])value?.Clone();
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly byte[] EnableNotificationValue = { 1, 0 };
        public static readonly byte[] EnableIndicationValue = { 2, 0 };
        public static readonly byte[] DisableNotificationValue = { 0, 0 };

        byte[] value;

        internal BluetoothGattDescriptor(string uuid) { Uuid = UUID.FromString(uuid); }

        public UUID Uuid { get; }
        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        public bool SetValue(byte[] value) { this.value = (byte[])value?.Clone(); return true; }
        public byte[] GetValue() => (byte[])value?.Clone();
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode { Opportunistic = -1, LowPower = 0, Balanced = 1, LowLatency = 2 }
    public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }
    public enum BluetoothScanMatchMode { Aggressive = 1, Sticky = 2 }
    public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4, OutOfHardwareResources = 5, ScanningTooFrequently = 6 }
    public enum ScanSettingsPhy { Le1m = 1, Le2m = 2, LeCoded = 3, AllSupported = 255 }

    public class ScanFilter : Java.Lang.Object { }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi) { Device = device; Rssi = rssi; }
        public BluetoothDevice Device { get; }
        public int Rssi { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public class ScanSettings : Java.Lang.Object
    {
        internal ScanSettings() { }

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The settings are ignored. Every scan reports all advertising cutters every
            /// AdvertisingIntervalMs with AllMatches, whatever scan mode, callback type or match
            /// mode was asked for.
            /// </summary>
            public Builder SetScanMode(ScanMode mode) => this;
            public Builder SetCallbackType(ScanCallbackType type) => this;
            public Builder SetMatchMode(BluetoothScanMatchMode mode) => this;
            public Builder SetLegacy(bool legacy) => this;
            public ScanSettings Build() => new ScanSettings();
        }
    }

    /// <summary>
    /// Reports every advertising cutter to each running scan, every AdvertisingIntervalMs (first
    /// right away), on the scanner's thread. A connected cutter doesn't advertise.
    /// </summary>
    public class BluetoothLeScanner : Java.Lang.Object
    {
        const int AdvertisingIntervalMs = 500;
        readonly Dictionary<ScanCallback, Timer> scans = new Dictionary<ScanCallback, Timer>();
        readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();

        internal BluetoothLeScanner()
        {
            new Thread(() => { foreach (var call in calls.GetConsumingEnumerable()) call(); })
            { IsBackground = true, Name = "BluetoothLeScanner" }.Start();
        }

        /// <summary>
        /// The filters are ignored, so the scan reports every advertising cutter. Android reports
        /// only the devices that match one of the given filters.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (scans)
            {
                if (scans.ContainsKey(callback))
                {
                    calls.Add(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                scans[callback] = new Timer(_ => calls.Add(() =>
                {
                    lock (scans)
                        if (!scans.ContainsKey(callback)) return;
                    foreach (var c in Air.Cutters.Where(c => c.Advertising))
                        callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(c.Device, c.Rssi));
                }), null, 0, AdvertisingIntervalMs);
            }
        }

        public void StopScan(ScanCallback callback)
        {
            if (callback == null) return;
            lock (scans)
                if (scans.Remove(callback, out var timer))
                    timer.Dispose();
        }
    }
}
