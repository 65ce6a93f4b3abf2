/*
 * Table row for a locally created or updated entry waiting to upload. It holds the file and
 * thumbnail bytes, a retry counter for each of the two parts, and progress flags.
 */
using SQLite;
using System;

namespace ValdaNex.Cache
{
    public class NewLibEntry : ITable<string>
    {
        [Flags]
        public enum NewLibEntryFlags : Int16
        {
            /// <summary>
            /// Create is zero, meaning no bits are set; Uploaded is 24, the file bit 8 and the
            /// thumbnail bit 16 together.
            /// </summary>
            Create = 0,
            Update = 1,            
            UploadFailed = 2,
            FileUploaded = 8,
            ThumbUploaded = 16,
            Uploaded = FileUploaded | ThumbUploaded,
        }

        [PrimaryKey]
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string FileHash { get; set; }
        public byte[] FileData { get; set; }
        public byte[] ThumbData { get; set; }
        public int FileUploadAttemptsLeft { get; set; }
        public int ThumbUploadAttemptsLeft { get; set; }
        public NewLibEntryFlags Flags { get; set; }
        public string Name { get; set; }
        public string OverwrittenEntryId { get; set; }
    }
}
