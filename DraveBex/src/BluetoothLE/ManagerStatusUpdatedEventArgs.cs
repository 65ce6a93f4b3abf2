/*
 * Payload of StatusUpdated, carrying the manager status update.
 */
using System;

namespace DraveBex.BluetoothLE
{
    public class ManagerStatusUpdatedEventArgs : EventArgs
    {
        public ManagerStatusUpdate Status { get; set; }
    }
}
