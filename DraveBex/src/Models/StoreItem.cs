/*
 * A store listing: an id fixed at construction, plus a settable thumbnail, design cut type and
 * price kept as text.
 */
using System;
using ValdaNex;
using Xamarin.Forms;

namespace DraveBex.Models
{
    public class StoreItem
    {

        private string id;
        public StoreItem(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        public ImageSource Thumbnail { get; set; }

        public DesignCutType Type { get; set; }

        public string Price { get; set; }
    }
}
