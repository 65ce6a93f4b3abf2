// Stand-in for Android.App of Mono.Android: the application context, activities and their life
// cycle. The system (a host program or a test) sets the activity's launch Intent and drives it
// through the public Perform* methods, in Android's order: PerformCreate, PerformStart,
// PerformResume ... PerformPause, PerformStop, PerformRestart/PerformDestroy. The system dialogs an
// activity opens (enable Bluetooth, permissions) are answered as a user who agrees, after the
// current message.
using System;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Application : Context
    {
        static readonly Application instance = new Application();

        /// <summary>The application context.</summary>
        public static Context Context => instance;

        internal static Application Instance => instance;
    }

    internal enum LifecycleEvent { Created, Started, Resumed, Paused, Stopped, Destroyed }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>The intents an activity takes besides its launch (the app's manifest entry).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string DataMimeType { get; set; }
        public string DataPathPattern { get; set; }
    }

    public class Activity : Context
    {
        internal static event Action<Activity, LifecycleEvent, Bundle> LifecycleChanged;

        public Application Application => Application.Instance;
        public bool IsFinishing { get; private set; }

        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // The system's side of the life cycle.
        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); LifecycleChanged?.Invoke(this, LifecycleEvent.Created, savedInstanceState); }
        public void PerformStart() { OnStart(); LifecycleChanged?.Invoke(this, LifecycleEvent.Started, null); }
        public void PerformRestart() { OnRestart(); PerformStart(); }
        public void PerformResume() { OnResume(); LifecycleChanged?.Invoke(this, LifecycleEvent.Resumed, null); }
        public void PerformPause() { OnPause(); LifecycleChanged?.Invoke(this, LifecycleEvent.Paused, null); }
        public void PerformStop() { OnStop(); LifecycleChanged?.Invoke(this, LifecycleEvent.Stopped, null); }
        public void PerformDestroy() { OnDestroy(); LifecycleChanged?.Invoke(this, LifecycleEvent.Destroyed, null); }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper == null || Looper.MainLooper.IsCurrentThread)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        public void Finish() => IsFinishing = true;

        /// <summary>Only the Bluetooth enable request has an activity on this phone; the user agrees.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action != BluetoothAdapter.ActionRequestEnable)
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            Phone.RunOnMain(() =>
            {
                Phone.BluetoothManager.Adapter.Enable();
                OnActivityResult(requestCode, Result.Ok, null);
            });
        }

        /// <summary>The permission dialog: the user allows each permission the app declares.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.RunOnMain(() =>
            {
                var results = permissions.Select(p => Phone.Grant(p) ? Permission.Granted : Permission.Denied).ToArray();
                foreach (var (p, r) in permissions.Zip(results))
                    if (r == Permission.Denied) Phone.Denied.Add(p); else Phone.Denied.Remove(p);
                OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        public bool ShouldShowRequestPermissionRationale(string permission) => Phone.Denied.Contains(permission);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048
    }
}
