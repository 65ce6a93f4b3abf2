/*
 * Base for a Bluetooth manager that holds an active device and a last connected device, and raises
 * device-found and status events that subclasses trigger through the protected On methods.
 * Connecting goes through the active device, which subclasses assign; ClearActiveDevice only drops
 * the reference.
 */
using System;

namespace DraveBex.BluetoothLE
{
    public class BRADETOBluetoothManagerBase
    {
        protected ISRTBluetoothDevice activeDevice;
        protected ISRTBluetoothDevice lastConnectedDevice;

        public event EventHandler<DeviceFoundEventArgs> DeviceFound;
        public event EventHandler<ManagerStatusUpdatedEventArgs> StatusUpdated;

        /// <summary>
        /// Handlers receive this manager as sender; with no subscribers nothing is raised.
        /// </summary>
        protected void OnDeviceFound(ISRTBluetoothDevice device, int rssi)
        {
            DeviceFound?.Invoke(this, new DeviceFoundEventArgs { Device = device, Rssi = rssi });
        }

        protected void OnStatusUpdated(ManagerStatusUpdate status)
        {
            StatusUpdated?.Invoke(this, new ManagerStatusUpdatedEventArgs() {Status = status});
        }

        public void SaveLastConnectedDevice(ISRTBluetoothDevice lastDevice)
        {
            lastConnectedDevice = lastDevice;
        }

        public ISRTBluetoothDevice GetLastConnectedDevice()
        {
            return lastConnectedDevice;
        }

        public ISRTBluetoothDevice getActiveDevice()
        {
            return activeDevice;
        }

        public bool connectToActiveDevice()
        {
            // With no active device the connection is reported as failed instead of throwing.
            if (activeDevice == null)
            {
                return false;
            }

            return activeDevice.TryConnect();
        }

        public void ClearActiveDevice()
        {
            activeDevice = null;
        }
    }
}
