/*
 * Immutable message pairing a CloudEntry with a sync status, both fixed when the constructor runs.
 */
namespace ValdaNex
{
    public class CloudEntryStatusChangedMessage
    {
        public CloudEntryStatusChangedMessage(CloudEntry entry, CloudEntrySyncStatus syncStatus)
        {
            Entry = entry;
            SyncStatus = syncStatus;
        }

        public CloudEntry Entry { get; }
        public CloudEntrySyncStatus SyncStatus { get; }
    }
}
