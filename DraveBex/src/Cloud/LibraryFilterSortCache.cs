/*
 * Caches the filtered, name-sorted file list of a library and rebuilds it only when a different
 * library object is passed or its change time has advanced. Entries under the recycle bin folder,
 * folders, and names with unlisted extensions are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValdaNex;

namespace DraveBex.Cloud
{
    public class LibraryFilterSortCache : ILibraryFilterSortCache
    {
        private const string FontsFolder = "CLOUD_ID_FONTS:1000000000000";
        private const string RecycleBinFolder = "CLOUD_ID_RECYCLE_BIN:1000000000005";

        private ICloudLibrary library;
        private long lastChangeTime;
        private IEnumerable<CloudEntry> entries;

        public bool HasId => false;

        public IEnumerable<CloudEntry> GetEntries(ICloudLibrary library)
        {
            if (library == null) throw new ArgumentNullException(nameof(library));

            // Reference equality, so a different object for the same library still forces a
            // rebuild.
            if (!ReferenceEquals(this.library, library) || library.LastChangeTime > lastChangeTime)
            {
                this.library = library;
                lastChangeTime = library.LastChangeTime;
                // The query is deferred, so it runs again each time the returned sequence is
                // enumerated.
                entries = library.Index.DisplayEntries.Where(e => !e.Path.StartsWith(RecycleBinFolder) && Match(e) && !e.IsFolder).OrderBy(e => e.Name, StringComparer.CurrentCulture);
            }
            return entries;
        }

        public bool Match(CloudEntry entry)
        {
            var lastDot = entry.Name.LastIndexOf('.');
            // Names without a dot pass; otherwise the text after the last dot is compared in
            // lowercase, so Logo.SVG passes.
            if (lastDot == -1) return true;
            var extension = entry.Name.Substring(lastDot + 1).ToLowerInvariant();
            return extension == "svg" || extension == "studio3" || extension == "studio" || extension == "gst" || extension == "ttf" || extension == "otf" || extension == "png" || extension == "jpg" || extension == "jpeg";
        }
    }
}
