/*
 * Sync states; Waiting equals InProgress and Error equals Failed.
 */
namespace ValdaNex
{
    public enum CloudEntrySyncStatus
    {
        Unknown = 0,
        InProgress,
        Succeed,
        Failed,
        Waiting = InProgress,
        Error = Failed,
    }
}
