using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using BRADETO.XamarinFormsUtils;
using DraveBex.BluetoothLE;
using DraveBex.Print;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace DraveBex.Droid
{
    [Activity(Label = "DraveBex", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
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

            string deviceId = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            LoadApplication(new App(deviceId));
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
