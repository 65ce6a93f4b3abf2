namespace ValdaNex
{
    /// <summary>
    /// What a new file entry is made from: its name, upload data and, when it replaces one, the original entry.
    /// </summary>
    public class CloudFileProperties
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public string FileHash { get; set; }
        public string FileSize { get; set; }
        public CloudEntry OriginalEntry { get; set; }
        public bool Viewed { get; set; }
    }
}
