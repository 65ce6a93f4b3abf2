/*
 * Sends an existing PDF file to Android's print framework. printPDF gives the print manager an
 * adapter that reports the file as one document with no page count, then streams the file's bytes
 * unchanged to the print destination. Printing an image is declined.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Print;
using DraveBex.Print;
using Java.IO;
using Plugin.CurrentActivity;

namespace DraveBex.Droid
{
    /// <summary>
    /// Prints through Android's print manager. Android prints the PDF that Printing makes;
    /// printing a picture is the iOS path.
    /// </summary>
    class AndroidPrint : IPrint
    {
        public bool printImage(string path)
        {
            return false;
        }

        /// <summary>
        /// Uses the current activity's print service, so an activity must be available. Returns
        /// true once the job is handed to the print manager, not when printing finishes.
        /// </summary>
        public bool printPDF(string path, string fileName)
        {
            var printManager = (PrintManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.PrintService);
            printManager.Print(fileName, new PdfDocumentAdapter(path, fileName), null);
            return true;
        }

        class PdfDocumentAdapter : PrintDocumentAdapter
        {
            readonly string path;
            readonly string fileName;

            public PdfDocumentAdapter(string path, string fileName)
            {
                this.path = path;
                this.fileName = fileName;
            }

            public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
            {
                if (cancellationSignal.IsCanceled)
                {
                    callback.OnLayoutCancelled();
                    return;
                }
                // No page count is set, so the print framework works it out from the written PDF.
                // The true flag marks the layout as changed.
                callback.OnLayoutFinished(new PrintDocumentInfo.Builder(fileName).SetContentType(PrintContentType.Document).Build(), true);
            }

            public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
            {
                try
                {
                    // Copies the whole file in 16 KB chunks whatever page ranges were asked for,
                    // which is why all pages are reported as written.
                    using (var input = new FileInputStream(path))
                    using (var output = new FileOutputStream(destination.FileDescriptor))
                    {
                        var buffer = new byte[16384];
                        int read;
                        while ((read = input.Read(buffer)) > 0)
                            output.Write(buffer, 0, read);
                    }
                    callback.OnWriteFinished(new[] { PageRange.AllPages });
                }
                catch (Exception e)
                {
                    // Any read or write failure, such as a missing file, goes back to the print
                    // framework as a failed write instead of being thrown.
                    callback.OnWriteFailed(e.Message);
                }
            }
        }
    }
}
