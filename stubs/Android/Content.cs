// Stand-in for Android.Content, Android.Content.PM, Android.Manifest, Android.Net and Android.Provider
// of Mono.Android: contexts, intents and their data addresses, the content resolver (which opens file
// addresses), broadcast receivers, the package manager (which reads the app's AndroidManifest.xml
// beside the program) and runtime permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string PrintService = "print";

        public PackageManager PackageManager => PackageManager.Instance;
        public string PackageName => Phone.App.Package;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Only the Bluetooth and print names give a service in this stub, and any other name gives
        /// null, whereas Android returns the matching manager for each service name it knows.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            BluetoothService => Phone.BluetoothManager,
            PrintService => Android.Print.PrintManager.Instance,
            _ => null
        };

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Receivers)
                Phone.Receivers.Add((receiver, filter, this));
            // This is always null here, whereas Android returns the current sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Phone.Receivers)
                if (Phone.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>Delivers the intent to every receiver whose filter has its action, on the main thread.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> targets;
            lock (Phone.Receivers)
                targets = Phone.Receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            // While no main looper exists, each receiver runs at once on the calling thread before
            // SendBroadcast returns, whereas Android always delivers a broadcast later, on the
            // main thread.
            foreach (var t in targets)
                Phone.RunOnMain(() => t.Receiver.OnReceive(t.Context, intent));
        }

        public Permission CheckSelfPermission(string permission) => Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Opens the data at the address; on this phone the addresses are files (file://).</summary>
        public Stream OpenInputStream(Android.Net.Uri uri) =>
            File.Exists(uri.Path) ? File.OpenRead(uri.Path) : throw new Java.IO.FileNotFoundException(uri.Path + ": open failed: ENOENT (No such file or directory)");
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter(string action) { actions.Add(action); }

        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }
}

namespace Android.Net
{
    /// <summary>An address such as file:///sdcard/Download/card.studio3.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;

        Uri(System.Uri uri) { this.uri = uri; }

        /// <summary>
        /// System.Uri throws UriFormatException for a string it cannot read as an absolute address,
        /// whereas Android's Uri.parse accepts any string without checking it.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));

        public string Path => System.Uri.UnescapeDataString(uri.AbsolutePath);
        public string LastPathSegment => System.IO.Path.GetFileName(Path);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, Permissions = 4096 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        // What the phone has.
        static readonly string[] features = { "android.hardware.bluetooth", "android.hardware.bluetooth_le", "android.hardware.touchscreen" };

        public bool HasSystemFeature(string name) => features.Contains(name);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var m = Phone.App;
            // Only the app's own package is known and the flags are ignored, whereas Android looks
            // up any installed package and fills in activities or requested permissions when the
            // flags ask for them.
            if (packageName != m.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = m.Package, VersionName = m.VersionName, LongVersionCode = m.VersionCode };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// android_id is the DRAVEBEX_ANDROID_ID environment variable, else 16 hex digits made
            /// from the machine and user name (stable, like the phone's).
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any setting other than android_id gives null in this stub, and the resolver is
                // not used, whereas Android returns the stored value of each secure setting.
                if (name != AndroidId)
                    return null;
                var id = Environment.GetEnvironmentVariable("DRAVEBEX_ANDROID_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

namespace Android
{
    /// <summary>The phone's own state: the app's manifest, its permissions, receivers and radio.</summary>
    internal static class Phone
    {
        internal static readonly List<(Android.Content.BroadcastReceiver Receiver, Android.Content.IntentFilter Filter, Android.Content.Context Context)> Receivers
            = new List<(Android.Content.BroadcastReceiver, Android.Content.IntentFilter, Android.Content.Context)>();

        static readonly HashSet<string> granted = new HashSet<string>();
        internal static readonly HashSet<string> Denied = new HashSet<string>();

        // Permissions the user must grant at run time; the others are granted with the install.
        static readonly string[] runtime =
        {
            Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation,
            Manifest.Permission.BluetoothConnect, Manifest.Permission.BluetoothScan,
            "android.permission.CAMERA", "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE"
        };

        static AppManifest manifest;
        internal static AppManifest App => manifest ??= AppManifest.Load();

        static Android.Bluetooth.BluetoothManager bluetoothManager;
        internal static Android.Bluetooth.BluetoothManager BluetoothManager => bluetoothManager ??= new Android.Bluetooth.BluetoothManager();

        internal static bool IsGranted(string permission)
        {
            if (!App.Permissions.Contains(permission))
                return false;
            lock (granted)
                return !runtime.Contains(permission) || granted.Contains(permission);
        }

        /// <summary>The user answers the permission dialog: allows what the app declares.</summary>
        internal static bool Grant(string permission)
        {
            if (!App.Permissions.Contains(permission))
                return false;
            lock (granted)
                granted.Add(permission);
            return true;
        }

        /// <summary>Runs the action on the main looper, or at once while no main looper exists.</summary>
        internal static void RunOnMain(Action action)
        {
            if (Looper.MainLooper == null)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }
    }

    internal sealed class AppManifest
    {
        internal string Package, VersionName;
        internal long VersionCode;
        internal HashSet<string> Permissions = new HashSet<string>();

        /// <summary>Reads AndroidManifest.xml from the program's folder, as the package installer does.</summary>
        internal static AppManifest Load()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                throw new InvalidOperationException("No app is installed: AndroidManifest.xml is missing from " + AppContext.BaseDirectory);
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(path).Root;
            var m = new AppManifest
            {
                Package = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = long.TryParse((string)root.Attribute(android + "versionCode"), out var c) ? c : 0
            };
            foreach (var p in root.Elements("uses-permission"))
                m.Permissions.Add((string)p.Attribute(android + "name"));
            return m;
        }
    }
}
