namespace DraveBex.BluetoothLE
{
    public enum CutterStateCode
    {
        ready1, //standby after initializing (engines momentarily engage)
        busy,//engines engaged
        ready2,//ready to cut when user opts to do so
        paused,//paused by user or cutter
        cancel,//operation cancelled by user
        unknown

    }
}
