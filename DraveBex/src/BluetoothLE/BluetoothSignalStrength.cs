/*
 * Signal strength grades, ordered from None (0) to Excellent (5).
 */
namespace DraveBex.BluetoothLE
{
    public enum BluetoothSignalStrength
    {
        None = 0,
        VeryWeak = 1,
        Weak = 2,
        Good = 3,
        Strong = 4,
        Excellent = 5
    }
}
