// Stand-in for Android.Print of Mono.Android and the phone's print spooler. The printer is a
// folder: a print job lays out and writes its document into <job name>.pdf in the folder named
// by DRAVEBEX_PRINT_DIR (default: "printer" in the temp folder's DraveBex folder).
using System;
using System.IO;
using System.Linq;
using Android.OS;

namespace Android.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        /// <summary>
        /// This stub only sets the flag. Android's CancellationSignal also runs a listener
        /// registered with setOnCancelListener, and this stub has no way to register one.
        /// </summary>
        public void Cancel() => IsCanceled = true;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Android.Print
{
    public enum PrintContentType { Unknown = -1, Document = 0, Photo = 1 }

    public class PrintAttributes : Java.Lang.Object { }

    public sealed class PageRange : Java.Lang.Object
    {
        public static readonly PageRange AllPages = new PageRange();
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        PrintDocumentInfo(string name, PrintContentType type) { Name = name; ContentType = type; }
        public string Name { get; }
        public PrintContentType ContentType { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly string name;
            PrintContentType type = PrintContentType.Unknown;
            public Builder(string name) { this.name = name; }
            public Builder SetContentType(PrintContentType type) { this.type = type; return this; }
            public PrintDocumentInfo Build() => new PrintDocumentInfo(name, type);
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart() { }
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);
        public virtual void OnFinish() { }

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal Action<PrintDocumentInfo> Finished;
            internal LayoutResultCallback() { }
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) => Finished?.Invoke(info);
            public virtual void OnLayoutFailed(string error) => Android.Util.Log.Info("PrintSpooler", "layout failed: " + error);
            public virtual void OnLayoutCancelled() { }
        }

        public class WriteResultCallback : Java.Lang.Object
        {
            internal Action Finished;
            internal WriteResultCallback() { }
            public virtual void OnWriteFinished(PageRange[] pages) => Finished?.Invoke();
            public virtual void OnWriteFailed(string error) => Android.Util.Log.Info("PrintSpooler", "write failed: " + error);
            public virtual void OnWriteCancelled() { }
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        public bool IsCompleted { get; internal set; }
        public bool IsFailed { get; internal set; }
    }

    public class PrintManager : Java.Lang.Object
    {
        internal static readonly PrintManager Instance = new PrintManager();

        static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DRAVEBEX_PRINT_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "DraveBex", "printer");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Spools the document on the main thread: start, layout, write all pages, finish.</summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var job = new PrintJob();
            Phone.RunOnMain(() =>
            {
                var signal = new CancellationSignal();
                var name = string.Concat(printJobName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                var write = new PrintDocumentAdapter.WriteResultCallback { Finished = () => job.IsCompleted = true };
                var layout = new PrintDocumentAdapter.LayoutResultCallback
                {
                    Finished = info => documentAdapter.OnWrite(new[] { PageRange.AllPages },
                        new ParcelFileDescriptor(Path.Combine(Folder, name + ".pdf")), signal, write)
                };
                documentAdapter.OnStart();
                documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), signal, layout, new Bundle());
                documentAdapter.OnFinish();
                // Android's spooler drives the adapter asynchronously and waits for its callbacks.
                // In this stub, the job is marked failed when the write has not been reported
                // finished by the time OnFinish returns, and that includes a layout that failed or
                // was cancelled.
                job.IsFailed = !job.IsCompleted;
            });
            return job;
        }
    }
}
