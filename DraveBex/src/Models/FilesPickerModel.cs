/*
 * A list of design data providers, plus the name of the library page to open.
 */
using System.Collections.Generic;
using DraveBex.Cloud;

namespace DraveBex.Models
{
    public class FilesPickerModel : List<IDesignDataProvider>
    {
        public static string FreeDesignsPage = "FreeDesignsPage";

        public string LibraryPage { get; set; }

    }
}
