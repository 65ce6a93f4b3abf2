/*
 * Flags where Outdated is zero, so Updated and Fast combine, e.g. 0x5.
 */
using System;

namespace DraveBex.Cutting
{
    [Flags]
    public enum FirmwareVersionCheckResult
    {
        Outdated = 0x0,
        Updated = 0x1,
        Fast = 0x4
    }
}
