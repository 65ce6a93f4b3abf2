/*
 * Payload of DeviceFound: the discovered device and its signal strength.
 */
using System;

namespace DraveBex.BluetoothLE
{
    public class DeviceFoundEventArgs : EventArgs
    {
        public ISRTBluetoothDevice Device { get; set; }
        public int Rssi { get; set; }
    }
}
