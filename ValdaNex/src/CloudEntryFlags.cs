/*
 * Per-entry bit flags stored as a 16-bit value, combinable with each other.
 */
using System;

namespace ValdaNex
{
    [Flags]
    public enum CloudEntryFlags : Int16
    {
        None = 0,
        Favourite = 0x01,
        Viewed = 0x02,
    }
}
