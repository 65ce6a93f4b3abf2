/*
 * Connection states for a Bluetooth device or adapter, covering connecting and bonding, disconnect
 * causes, adapter and permission failures, and feature detection.
 */
namespace DraveBex.BluetoothLE
{
    public enum BluetoothState
    {
        New,
        Error,
        Connecting,
        Bonding,
        Disconnecting,
        Connected,
        ConnectionFailed,
        Disconnected,
        UnknownError,
        DeviceDisconnected,
        DeviceDisconnectedOutOfRange,
        Failed,
        NotAvailable,
        NotAuthorized,
        PoweredOff,
        PairingFailure,
        IncompatibleDevice,
        DetectingSoftwareFeatures
    }
}
