using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using BRADETO.XamarinFormsUtils;
using DraveBex.BluetoothLE;
using DraveBex.Print;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DraveBex.Droid
{
    [Activity(Label = "DraveBex", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "file", "content" }, DataHost = "*", DataMimeType = "*/*", DataPathPattern = ".*\\.studio3")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>The extra of a web launch that names the cutter (a CutterSpec id such as "cutter-cameo4").</summary>
        public const string ExtraMachineType = "machineType";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The app resolves these while it is being made (ViewModelLocator), so they go first.
            // One manager a process: the app's locator keeps the first, and the bond broadcasts look it up here.
            if (DependencyService.Get<ISRTBluetoothManager>() == null)
                DependencyService.Register<ISRTBluetoothManager, BRADETOBluetoothManager>();
            DependencyService.Register<ICrossPackageInfo, CrossPackageInfo>();
            DependencyService.Register<ICrossLog, CrossLog>();
            DependencyService.Register<IPrint, AndroidPrint>();
            DependencyService.Register<IBluetoothPermission, BluetoothPermission>();

            OpenFromWeb(Intent);

            string deviceId = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            LoadApplication(new App(deviceId));
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenFromWeb(intent);
        }

        // A web page opens a Studio3 file with the app (ACTION_VIEW): the file is copied into the cache
        // folder, and Arrange opens it (if it was there) with the cutter that the extra names when it next appears.
        void OpenFromWeb(Intent intent)
        {
            if (intent.Action != Intent.ActionView || intent.Data == null)
                return;
            var file = Path.Combine(FileSystem.CacheDirectory, intent.Data.LastPathSegment);
            try
            {
                using (var input = ContentResolver.OpenInputStream(intent.Data))
                using (var output = File.Create(file))
                    input.CopyTo(output);
            }
            catch (Java.IO.FileNotFoundException)
            {
                // No file there: nothing is opened, the cutter is still applied.
                file = null;
            }
            App.WebStudio3File = file;
            App.WebMachineType = intent.GetStringExtra(ExtraMachineType);
            App.LaunchedFromWeb = true;
            App.HandledLaunchFromWeb = false;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            BRADETOBluetoothManager.OnActivityResult(requestCode, resultCode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            BluetoothPermission.OnRequestPermissionsResult(requestCode, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
