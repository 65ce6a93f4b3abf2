/*
 * Holds a signal strength reading together with its time, both fixed at construction.
 */
using System;

namespace DraveBex.BluetoothLE
{
    public class rssiRecord
    {
        private DateTime timeStamp;
        private int rssiValue;

        public rssiRecord(DateTime dateTime, int rssi)
        {
            timeStamp = dateTime;
            rssiValue = rssi;
        }

    }
}
