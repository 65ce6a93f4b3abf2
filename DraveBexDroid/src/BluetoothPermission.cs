/*
 * Checks and requests the Android 12 Bluetooth scan and connect permissions. RequestAsync starts
 * the system request and returns a pending task, which OnRequestPermissionsResult completes once
 * the activity forwards the answer. A single static field holds the pending request, so only one
 * is tracked at a time.
 */
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Android.OS;
using DraveBex.BluetoothLE;
using Plugin.CurrentActivity;
using Xamarin.Essentials;

namespace DraveBex.Droid
{
    /// <summary>
    /// The Bluetooth scan/connect permissions that Android 12 asks the user for at run time.
    /// Earlier versions grant Bluetooth with the install.
    /// </summary>
    class BluetoothPermission : IBluetoothPermission
    {
        /// <summary>
        /// Differs from the enable-Bluetooth request code 2, so the two kinds of result can be told
        /// apart.
        /// </summary>
        const int RequestBluetoothPermissions = 3;
        static readonly string[] permissions = { Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect };
        static TaskCompletionSource<PermissionStatus> request;

        public Task<PermissionStatus> CheckStatusAsync()
        {
            return Task.FromResult(GetStatus());
        }

        public Task<PermissionStatus> RequestAsync()
        {
            if (GetStatus() == PermissionStatus.Granted)
                return Task.FromResult(PermissionStatus.Granted);

            request = new TaskCompletionSource<PermissionStatus>();
            CrossCurrentActivity.Current.Activity.RequestPermissions(permissions, RequestBluetoothPermissions);
            return request.Task;
        }

        public bool ShouldShowRationale()
        {
            return permissions.Any(p => CrossCurrentActivity.Current.Activity.ShouldShowRequestPermissionRationale(p));
        }

        static PermissionStatus GetStatus()
        {
            // Below Android 12 (API 31) these permissions need no run-time request, so they count
            // as granted.
            if (Build.VERSION.SdkInt < BuildVersionCodes.S)
                return PermissionStatus.Granted;

            var context = Android.App.Application.Context;
            // Both permissions must be granted; if either is missing, the status is Denied.
            return permissions.All(p => context.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        internal static void OnRequestPermissionsResult(int requestCode, Permission[] grantResults)
        {
            if (requestCode != RequestBluetoothPermissions || request == null)
                return;

            // The field is cleared before the task completes, so code that continues from the task
            // can start a new request.
            var pending = request;
            request = null;
            // An empty result array, as when the request is interrupted, counts as Denied.
            pending.TrySetResult(grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }
}
