using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValdaNex
{
    /// <summary>
    /// Changes between two indexes: new, deleted and changed (moved, renamed, flagged) entries.
    /// Sent and received as arrays of entry lines.
    /// </summary>
    public class CloudDiff
    {
        public List<CloudEntry> Additions { get; } = new List<CloudEntry>();
        public List<CloudEntry> Deletions { get; } = new List<CloudEntry>();
        public List<CloudEntry> Moves { get; } = new List<CloudEntry>();

        [JsonIgnore]
        public bool Empty => Additions.Count == 0 && Deletions.Count == 0 && Moves.Count == 0;

        public void Populate(JObject obj)
        {
            Fill(Additions, obj["additions"]);
            Fill(Deletions, obj["deletions"]);
            Fill(Moves, obj["moves"]);
        }

        private static void Fill(List<CloudEntry> list, JToken lines)
        {
            list.Clear();
            if (lines != null)
                foreach (var line in lines)
                    list.Add(CloudEntry.Deserialize(line.Value<string>()));
        }
    }
}
