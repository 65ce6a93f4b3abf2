/*
 * Serves designs bundled as resources. Thumbnail resource keys define the design list: each key
 * becomes a local CloudEntry, sorted by Name, and its value is kept for thumbnails. Design bytes
 * are fetched by the same name from a second resource manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace ValdaNex
{
    public class EmbeddedDesigns : IEmbeddedDesigns
    {
        private IDictionary thumbnails;
        private ResourceManager designRes;

        public EmbeddedDesigns(ResourceManager designRes, ResourceManager designThumbRes)
        {
            this.designRes = designRes;
            // Resources for the current culture are requested with fallback to parent cultures;
            // this query is enumerated twice, once for the entries and once for the dictionary.
            var t = from e in designThumbRes.GetResourceSet(CultureInfo.CurrentCulture, true, true).Cast<DictionaryEntry>() select e;
            Entries = (from d in t select CloudEntry.CreateLocalEntry(d.Key.ToString()) into c orderby c.Name select c).ToList();
            thumbnails = t.ToDictionary(x => x.Key, x => x.Value);
        }

        public IList<CloudEntry> Entries { get; }

        public ICollection DesignNames => thumbnails.Keys;

        public ImageSource GetThumb(string name)
        {
            // The factory wraps the stored byte array in a new stream each time the image source
            // loads.
            return ImageSource.FromStream(()=> new MemoryStream((byte[])thumbnails[name]));
        }

        public Stream GetDesign(string name)
        {
            return new MemoryStream((byte[])designRes.GetObject(name)); ;
        }
    }
}
