using DraveBex.Print;
using SkiaSharp;
using System.IO;
using Xamarin.Forms;

namespace DraveBex.Models
{
    class Printing
    {
        /// <summary>
        /// Print sillhouette and registration marks
        /// </summary>
        /// <param name="mediaRect">
        /// Measure of the paper/mat where the cutter will cut. Based on selected media and mat
        /// </param>
        /// <param name="hasNoMat">
        /// <b>Mat type</b>: true if mat is none <br />
        /// Since the printed regmark will only appear on a white background, it is white in color,
        /// so having no mat (i.e. the cutting paper will be printed on a white background) makes
        /// them drawable
        /// </param>
        /// <param name="isCameoProMk2">
        /// Machine type: true if current machine is Cameo Pro MK2
        /// </param>
        public bool Print(SKRect mediaRect, bool hasNoMat, bool isCameoProMk2)
        {
            string filename = "SGOfile";
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);
            string vendor = "";
            string product = "";
            string description = "";
            var regMarkSettings = new RegMarkSettings();
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    App.mainscene.SavePNG(path, mediaRect, regMarkSettings.GetOffsets(hasNoMat), false, isCameoProMk2);
                    return DependencyService.Get<IPrint>().printImage(path);
                case Device.Android:
                    vendor = "Example Crafts Inc.";
                    product = "CutStudio";
                    description = "CutStudio Document";

                    App.mainscene.SavePDF(path, mediaRect, vendor, product, description, regMarkSettings.GetOffsets(hasNoMat), false, isCameoProMk2);
                    return DependencyService.Get<IPrint>().printPDF(path, filename);
                default:
                    return false;
            }
        }
    }
}
