/*
 * Models a library entry as a value whose path encodes its place in the folder tree, so its name,
 * its parent and whether it descends from a folder are all read back from that string. Move,
 * Modify and the child factories build new entries through the private constructor, which derives
 * Name from the path. ToString and Deserialize convert to and from the tab-separated line form,
 * with variable values percent-encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ValdaNex
{
    /// <summary>
    /// One library entry. It is immutable: every change returns a new instance. Its text form is one line,
    /// "id \t flags \t path" followed by "\t name=value" variables.
    /// A file's path is "&lt;parent's child prefix&gt;&lt;name&gt;:&lt;id&gt;"; a folder's is its child prefix
    /// "&lt;parent's child prefix&gt;&lt;name&gt;:&lt;id&gt;/" plus the mark '!'; home's path is the mark alone.
    /// Names are escaped so that they hold no '/', ':' or '%' and start above the mark.
    /// The type follows from the id: 1000000000000-1000000000006 special folders (home is 1000000000006),
    /// other numbers purchased designs, 'u' user files, 'f' user folders, 'l' local designs.
    /// </summary>
    [JsonConverter(typeof(ToStringJsonConverter))]
    public class CloudEntry
    {
        /// <summary>
        /// Home's id, which is also the upper bound of the special-folder range checked in
        /// GetTypeFromId.
        /// </summary>
        private const string HomeId = "1000000000006";
        private const char FolderMark = '!';
        /// <summary>
        /// Ordinal and sorted, so ToString writes the variables in a fixed order.
        /// </summary>
        private SortedDictionary<string, string> variables = new SortedDictionary<string, string>(StringComparer.Ordinal);

        protected CloudEntry()
        {
        }

        /// <summary>
        /// Name comes from the last path segment. For a folder "a:f1/x:f2/!", the '!' and the '/'
        /// are removed, leaving "a:f1/x:f2", and the name is "x". For the file "a:f1/b%2Fc:u9", the
        /// name is "b/c".
        /// </summary>
        private CloudEntry(string id, string path, CloudEntryFlags flags, IDictionary<string, string> variables)
        {
            Id = id;
            Path = path;
            Flags = flags;
            if (variables != null)
                this.variables = new SortedDictionary<string, string>(variables, StringComparer.Ordinal);
            var p = path.EndsWith(FolderMark) ? path[..^1].TrimEnd('/') : path;
            int start = p.LastIndexOf('/') + 1, colon = p.LastIndexOf(':');
            // For home's path "!", nothing is left and no ':' exists, so colon < start and Name is
            // "".
            Name = colon < start ? "" : DecodeString(p[start..colon]);
        }

        public string Id { get; protected set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public CloudEntryFlags Flags { get; private set; }
        public CloudEntryType Type => GetTypeFromId(Id);
        public bool IsFolder => Type == CloudEntryType.Folder || Type == CloudEntryType.SpecialFolder;

        /// <summary>
        /// A folder's path without its mark; for home this is "", so entries directly under home
        /// have paths with no '/'.
        /// </summary>
        private string ChildPrefix => Path[..^1];

        public string GetVariable(string name)
        {
            return variables.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Trace for "a:f1/x:f2/!": the last two characters are dropped, giving "a:f1/x:f2"; the
        /// last '/' is at 4, the ':' before it is at 1, and the parent is "f1". A path with no '/'
        /// belongs directly under home.
        /// </summary>
        public string GetParentId()
        {
            if (Id == HomeId)
                return null;
            var p = IsFolder ? Path[..^2] : Path;
            int slash = p.LastIndexOf('/');
            if (slash < 0)
                return HomeId;
            return p[(p.LastIndexOf(':', slash) + 1)..slash];
        }

        public bool IsChildOf(string parentId) => GetParentId() == parentId;

        /// <summary>True for entries below the folder with the id, and for that folder itself.</summary>
        public bool IsDescendantOf(string id) => id == HomeId ? Id != HomeId : Path.Contains(":" + id + "/");

        public CloudEntry Move(CloudEntry newParent, string newName = null)
        {
            // The new parent's ChildPrefix only makes sense for a folder; if newName is omitted,
            // the current Name is kept, re-encoded.
            return new CloudEntry(Id, newParent.ChildPrefix + EncodeString(newName ?? Name) + ":" + Id + (IsFolder ? "/" + FolderMark : ""), Flags, variables);
        }

        public CloudEntry Modify(CloudEntryFlags flags)
        {
            return new CloudEntry(Id, Path, flags, variables);
        }

        public CloudEntry CreateChildFile(CloudFileProperties props)
        {
            var original = props.OriginalEntry;
            // Starts from the original entry's variables, if any; props values replace them, and a
            // null value removes the variable.
            var vars = new Dictionary<string, string>(original?.variables ?? new SortedDictionary<string, string>());
            vars["file_hash"] = props.FileHash;
            vars["file_size"] = props.FileSize;
            vars["device_name"] = props.DeviceName;
            foreach (var key in vars.Where(v => v.Value == null).Select(v => v.Key).ToList())
                vars.Remove(key);
            // Keeps the original's flags and adds Viewed when props ask for it, but never clears a
            // flag.
            var flags = (original?.Flags ?? CloudEntryFlags.None) | (props.Viewed ? CloudEntryFlags.Viewed : CloudEntryFlags.None);
            // Without an id from props, the new file gets "u" plus a 16-character uuid.
            var id = props.Id ?? "u" + CloudUtils.GenerateUuid(16);
            return new CloudEntry(id, ChildPrefix + EncodeString(props.Name) + ":" + id, flags, vars);
        }

        public CloudEntry CreateChildFolder(string name)
        {
            // Returns null when this entry is not a folder or the name is blank.
            if (!IsFolder || string.IsNullOrWhiteSpace(name))
                return null;
            var id = "f" + CloudUtils.GenerateUuid(16);
            return new CloudEntry(id, ChildPrefix + EncodeString(name) + ":" + id + "/" + FolderMark, CloudEntryFlags.None, null);
        }

        public override string ToString()
        {
            // Flags are written as a decimal short, which Deserialize reads back with
            // short.TryParse.
            var sb = new StringBuilder().Append(Id).Append('\t').Append((short)Flags).Append('\t').Append(Path);
            foreach (var v in variables)
                sb.Append('\t').Append(v.Key).Append('=').Append(EncodeString(v.Value));
            return sb.ToString();
        }

        public static CloudEntry Deserialize(string line)
        {
            var parts = line?.Split('\t');
            // Rejects lines with fewer than three fields, an invalid id, an empty path,
            // non-numeric flags, or a variable with no '=' or a leading '='.
            if (parts == null || parts.Length < 3 || GetTypeFromId(parts[0]) == CloudEntryType.Invalid || parts[2].Length == 0 ||
                !short.TryParse(parts[1], out var flags) || parts.Skip(3).Any(v => v.IndexOf('=') <= 0))
                throw new CloudLibraryParseException("Invalid entry: " + line);
            // Splits at the first '=', so values may contain '='; a duplicate variable name makes
            // ToDictionary throw.
            var vars = parts.Skip(3).ToDictionary(v => v[..v.IndexOf('=')], v => DecodeString(v[(v.IndexOf('=') + 1)..]));
            return new CloudEntry(parts[0], parts[2], (CloudEntryFlags)flags, vars);
        }

        /// <summary>An entry for a design that ships with the app; its id stays the same for the same name.</summary>
        public static CloudEntry CreateLocalEntry(string name)
        {
            // The id depends only on the name, so the same name always maps to the same entry.
            var id = "l" + CloudUtils.GetHexSha1(name).Substring(0, 16);
            return new CloudEntry(id, EncodeString(name) + ":" + id, CloudEntryFlags.None, null);
        }

        public static CloudEntryType GetTypeFromId(string id)
        {
            if (string.IsNullOrEmpty(id))
                return CloudEntryType.Invalid;
            // All-digit ids of 13 characters from "1000000000000" to "1000000000006" are special
            // folders; other digit strings, such as "1000000000007" or "42", are purchased files.
            if (id.All(char.IsAsciiDigit))
                return id.Length == HomeId.Length && string.CompareOrdinal(id, "1000000000000") >= 0 && string.CompareOrdinal(id, HomeId) <= 0
                    ? CloudEntryType.SpecialFolder : CloudEntryType.PurchasedFile;
            // After the first character, only digits and lowercase ASCII letters are allowed.
            if (!id.Skip(1).All(c => char.IsAsciiDigit(c) || (c >= 'a' && c <= 'z')))
                return CloudEntryType.Invalid;
            switch (id[0])
            {
                case 'u': return CloudEntryType.UserCreatedFile;
                case 'f': return CloudEntryType.Folder;
                case 'l': return CloudEntryType.LocalFile;
                default: return CloudEntryType.Invalid;
            }
        }

        public static string DecodeString(string text)
        {
            // Decodes every %XX sequence, not only the ones EncodeString produces.
            return Uri.UnescapeDataString(text);
        }

        private static string EncodeString(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                // Every character up to '!' (control characters, space and '!' itself), plus '%',
                // '/' and ':', becomes %XX; for example, "a b" becomes "a%20b".
                if (c <= FolderMark || c == '%' || c == '/' || c == ':')
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
