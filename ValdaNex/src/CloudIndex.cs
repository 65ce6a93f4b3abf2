/*
 * Keeps an in-memory index of cloud entries keyed by id, plus an optional path-ordered view that
 * folder browsing reads. Deserialize reads one entry per line, and SerializeAsync writes entries
 * separated by newlines. ComputeDiff compares two indexes, and ApplyDiff brings this one in line
 * with the other. Add, Modify, Remove, Move and ApplyDiff update the dictionary, keep the view in
 * step when it exists, and clear the cached hash when they change anything. Hash is computed
 * lazily from a CloudIndexStream bound to this index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaNex
{
    public class CloudIndex
    {
        /// <summary>
        /// Primary store keyed by entry id. Its key order is the order SerializeAsync writes and
        /// the order DisplayEntries falls back to.
        /// </summary>
        private SortedDictionary<string, CloudEntry> entries = new SortedDictionary<string, CloudEntry>();
        /// <summary>
        /// Secondary view ordered by pathComparer, built lazily by PopulateFolders and null until
        /// then. Every mutator checks it for null, so it is only maintained once something has
        /// asked for it.
        /// </summary>
        private SortedSet<CloudEntry> foldersEntries;
        private CloudIndexStream stream;
        /// <summary>
        /// Cached result of Hash; changes to entries set it to null so the next read recomputes it.
        /// </summary>
        private string hash;

        public CloudEntry this[string id]
        {
            get => entries[id];
        }

        public void Add(CloudEntry entry)
        {
            entries[entry.Id] = entry;
            if (foldersEntries != null)
            {
                // SortedSet.Add ignores an element the comparer already considers present, so the
                // old position is removed first and the entry is then re-added in its new place.
                foldersEntries.Remove(entry);
                foldersEntries.Add(entry);
            }
            hash = null;
        }

        static PathComparer pathComparer = new PathComparer();

        public CloudIndex()
        {
            stream = new CloudIndexStream(this);
        }

        public void Deserialize(StreamReader sr)
        {
            // The view and hash are dropped as well, so a later view is rebuilt from the lines
            // read here.
            entries.Clear();
            foldersEntries = null;
            hash = null;

            string line;
            while ((line = sr.ReadLine()) != null)
            {
                var entry = CloudEntry.Deserialize(line);
                // Add throws on a repeated id, so a stream with duplicate ids aborts partway and
                // keeps the entries read so far.
                entries.Add(entry.Id, entry);
            }
        }

        public void Reset()
        {
            entries.Clear();
            foldersEntries = null;
            hash = null;
        }

        public async Task SerializeAsync(StreamWriter sr)
        {
            // Entries are separated by '\n' with no trailing newline, and an empty index writes
            // nothing.
            if (entries.Count > 0)
            {
                await sr.WriteAsync(entries.First().Value.ToString());

                foreach (var entry in entries.Skip(1))
                {
                    await sr.WriteAsync('\n');
                    await sr.WriteAsync(entry.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Applies additions, then deletions, then moves. An addition whose id is already present
        /// throws from Add, while a move replaces whatever entry holds the id. In the view, the
        /// stored old instance is removed rather than the new one, so the old sort position is
        /// found.
        /// </summary>
        public void ApplyDiff(CloudDiff diff)
        {
            if (diff.Empty)
                return;

            hash = null;

            foreach (var entry in diff.Additions)
            {
                entries.Add(entry.Id, entry);
                foldersEntries?.Add(entry);
            }

            foreach (var entry in diff.Deletions)
            {
                entries.Remove(entry.Id);
                foldersEntries?.Remove(entry);
            }

            foreach (var entry in diff.Moves)
            {
                if (foldersEntries == null)
                {
                    entries.Remove(entry.Id);
                    entries.Add(entry.Id, entry);
                }
                else
                {
                    if (entries.TryGetValue(entry.Id, out var oldEntry))
                    {
                        entries.Remove(entry.Id);
                        foldersEntries.Remove(oldEntry);
                    }
                    entries.Add(entry.Id, entry);
                    foldersEntries.Add(entry);
                }
            }
        }

        public IEnumerable<CloudEntry> GetDescendentOf(CloudEntry folder, bool includeFolders = false)
        {
            // The folder path without its last character is the prefix that every descendant path
            // must start with.
            var pathStart = folder.Path[0..^1];
            var entries = DisplayEntries;
            foreach (var entry in entries)
            {
                // With includeFolders, any prefixed entry whose path length differs from the
                // folder's qualifies, which excludes the folder itself; without it, only
                // non-folder entries qualify.
                if ((includeFolders ? entry.Path.Length != folder.Path.Length : !entry.IsFolder) &&
                    entry.Path.StartsWith(pathStart))
                    yield return entry;            
            }
        }

        /// <summary>
        /// Builds the view first, then keeps entries that start with the folder's prefix and are
        /// longer than its path. Any exception ends the scan and returns the children found so far.
        /// </summary>
        public IEnumerable<CloudEntry> GetChildrenOf(CloudEntry folder, Func<CloudEntry, bool> filter)
        {
            List<CloudEntry> children = new List<CloudEntry>();

            try
            {
                PopulateFolders();

                var length = folder.Path.Length;
                var start = folder.Path[0..^1];
                foreach (var entry in foldersEntries)
                {
                    if (entry.Path.StartsWith(start) && entry.Path.Length > length)
                    {
                        // A non-folder is a direct child when no '/' follows position length+1. A
                        // folder is a direct child only when the first such '/' is its
                        // second-to-last character, so deeper entries are skipped.
                        int index = entry.Path.IndexOf('/', length + 1);
                        if ((entry.IsFolder && index == entry.Path.Length - 2) || index == -1)
                        {
                            if (filter(entry))
                                children.Add(entry);
                        }
                    }
                }
            }
            catch { }

            return children;
        }

        public IEnumerator<KeyValuePair<string, CloudEntry>> GetEnumerator() => entries.GetEnumerator();

        public bool IsEmpty() => entries.Count == 0;

        public IReadOnlyCollection<CloudEntry> Entries => entries.Values;

        public string Hash
        {
            get
            {
                // The stream is reset before each computation so hashing starts from its
                // beginning; the result stays cached until a mutation clears it.
                if (hash == null)
                {
                    stream.Reset();
                    hash = CloudUtils.GetHexSha1(stream);
                }
                return hash;
            }
        }

        /// <summary>
        /// Returns the sorted view once it is built, otherwise the dictionary values in id order.
        /// </summary>
        public IReadOnlyCollection<CloudEntry> DisplayEntries => (IReadOnlyCollection<CloudEntry>)foldersEntries ?? entries.Values;

        /// <summary>
        /// Builds what turns this index into other when passed to ApplyDiff. Ids found only in
        /// other become additions, and ids found only here become deletions. Shared ids whose
        /// ToString text differs become moves carrying other's entry.
        /// </summary>
        public CloudDiff ComputeDiff(CloudIndex other)
        {
            var diff = new CloudDiff();

            foreach (var entry in other.Entries)
            {
                CloudEntry oldEntry = null;
                if (entries.TryGetValue(entry.Id, out oldEntry))
                {
                    if (oldEntry.ToString() != entry.ToString())
                        diff.Moves.Add(entry);
                }
                else
                {
                    diff.Additions.Add(entry);
                }
            }

            foreach (var entry in Entries)
            {
                if (!other.entries.ContainsKey(entry.Id))
                    diff.Deletions.Add(entry);
            }

            return diff;
        }

        public CloudEntry FindEntryById(string id)
        {
            CloudEntry entry = null;
            entries.TryGetValue(id, out entry);
            return entry;
        }

        public CloudEntry FindDisplayEntryById(string id)
        {
            // Scans the view linearly and falls back to the id dictionary when the view is absent
            // or lacks the id.
            if (foldersEntries != null)
            {
                var entry = foldersEntries.FirstOrDefault(e => e.Id == id);
                if (entry != null)
                    return entry;
            }

            return FindEntryById(id);
        }

        public CloudEntry FindDisplayEntryByPath(CloudEntry folder, string name)
        {
            return GetChildrenOf(folder, e => e.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// First yields the entry with the fixed root id, or nothing at all when that entry is
        /// absent. Unless entry is that root, it then splits entry.Path on '/' and each segment on
        /// ':', looks up the second part as an id, and stops at the first segment without ':' or
        /// with an unknown id.
        /// </summary>
        public IEnumerable<CloudEntry> GetPathOf(CloudEntry entry)
        {
            CloudEntry currentEntry = null;

            if (entries.TryGetValue("1000000000006", out currentEntry))
                yield return currentEntry;
            else
                yield break;

            if (entry.Id == "1000000000006")
                yield break;

            foreach (var entryId in entry.Path.Split('/'))
            {
                var entryParts = entryId.Split(':');

                if (entryParts.Length < 2)
                    yield break;

                currentEntry = FindEntryById(entryParts[1]);

                if (currentEntry == null)
                    yield break;

                yield return currentEntry;
            }
        }

        private void PopulateFolders()
        {
            if (foldersEntries == null)
                foldersEntries = new SortedSet<CloudEntry>(entries.Values, pathComparer);
        }

        /// <summary>
        /// Touches only the view, not entries or the hash; the remove-then-add places the entry by
        /// pathComparer.
        /// </summary>
        public void AddDisplayEntry(CloudEntry entry)
        {

            MoveDisplayEntry(entry, entry);
        }

        public void MoveDisplayEntry(CloudEntry oldEntry, CloudEntry newEntry)
        {
            PopulateFolders();
            foldersEntries.Remove(oldEntry);
            foldersEntries.Add(newEntry);
        }

        public void RemoveDisplayEntryById(string id)
        {
            if (foldersEntries != null)
            {
                foldersEntries.RemoveWhere(e => e.Id == id);
            }

            entries.Remove(id);
        }

        /// <summary>
        /// Replaces the stored entry only when its id is already present, and clears the hash only
        /// in that case. The view is updated only if oldEntry (or entry, when oldEntry is null) was
        /// found in it, so an entry absent from the view is not added. Returns whether the id
        /// existed.
        /// </summary>
        public bool Modify(CloudEntry entry, CloudEntry oldEntry = null)
        {
            var modified = entries.ContainsKey(entry.Id);

            if (modified == true)
            {
                entries[entry.Id] = entry;
                hash = null;
            }

            if (foldersEntries != null)
            {
                if (foldersEntries.Remove(oldEntry ?? entry))
                    foldersEntries.Add(entry);
            }

            return modified;
        }

        public bool Remove(CloudEntry entry)
        {
            var removed = false;

            if (entry.IsFolder)
            {
                // ToList materializes the descendants before removal, because GetDescendentOf
                // lazily enumerates the same collections that are being modified.
                foreach (var child in GetDescendentOf(entry, true).ToList())
                {
                    removed |= entries.Remove(child.Id);
                    if (foldersEntries != null)
                    {
                        foldersEntries.Remove(child);
                    }
                }
            }
            removed |= entries.Remove(entry.Id);

            if (removed == true)
                hash = null;

            if (foldersEntries != null)
            {
                foldersEntries.Remove(entry);
            }

            return removed;
        }

        /// <summary>
        /// Returns null without changes when the entry is unknown, no parent resolves, it is
        /// already a child of newParent, it is a special folder, or a folder would move into its
        /// own descendant.
        /// </summary>
        public CloudEntry Move(CloudEntry entry, CloudEntry newParent, string newName = null)
        {
            if (!entries.ContainsKey(entry.Id))
                return null;

            // With no newParent, the entry's current parent is used, so the entry stays where it
            // is, as when only newName changes.
            if (newParent == null)
            {
                string parentId = entry.GetParentId();
                if (parentId == null)
                    return null;

                newParent = FindEntryById(parentId);
                if (newParent == null)
                    return null;
            }
            else if (entry.IsChildOf(newParent.Id))
                return null;

            if (entry.Type == CloudEntryType.SpecialFolder ||
                (entry.Type == CloudEntryType.Folder && newParent.IsDescendantOf(entry.Id)))
                return null;

            var newEntry = entry.Move(newParent, newName);
            Modify(newEntry, entry);

            if (entry.IsFolder)
            {
                // Descendants are gathered by the old path before any child changes. Each child
                // then looks its parent up by id, which returns the replaced version if that
                // parent was already modified.
                var children = new SortedSet<CloudEntry>(GetDescendentOf(entry, true), pathComparer);

                foreach (var child in children)
                {
                    var parentId = child.GetParentId();
                    var newChildParent = FindEntryById(parentId);
                    var newChild = child.Move(newChildParent);
                    Modify(newChild, child);
                }
            }

            return newEntry;
        }
    }
}
