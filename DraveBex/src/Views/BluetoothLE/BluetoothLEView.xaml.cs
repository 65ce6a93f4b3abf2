/*
 * Code-behind for the Bluetooth device page. It reads the view model from the binding context,
 * installs the list templates built in code, and checks Bluetooth and location permission before
 * each scan. Permission outcomes are reported as analytics events and alerts; a denied,
 * restricted, disabled or unknown status ends the handler without scanning. The view model is
 * disposed when the page leaves its parent, and scanning stops whenever the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using DraveBex.BluetoothLE;
using DraveBex.Models;
using DraveBex.ViewModels.BluetoothLE;


namespace DraveBex.Views.BluetoothLE
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BluetoothLEView : ContentPage
	{
        ISRTBluetoothDevice selectedDevice;
        BluetoothLEViewModel _viewModel;

        /// <summary>
        /// Static, so every instance of the page shares it. Once a request has run, it stays false
        /// for the rest of the process.
        /// </summary>
        static bool firstLocationPrermissionRequest = true;

		public BluetoothLEView ()
        {
            InitializeComponent();

            // Read after InitializeComponent so that a context set while the XAML loads is seen.
            // The cast throws if the context is of another type.
            _viewModel = (BluetoothLEViewModel)this.BindingContext;
            availableMachinesList.ItemTemplate = CreateMachineItemTemplate();
            foundNamesList.ItemTemplate = CreateNameItemTemplate();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the page was removed, so a disposable view model is disposed and
            // the context cleared.
            if (this.Parent == null)
            {
                var disposable = this.BindingContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                    this.BindingContext = null;
                }
            }
        }

        void Continue_Pressed(object sender, EventArgs e)
        {
            _viewModel.ContinueClicked();
        }

        /// <summary>
        /// An exception inside the try is reported, and the handler still goes on to the scan; only
        /// the early returns skip it.
        /// </summary>
        async void StartScanClicked(object sender, EventArgs e)
        {
            try
            {
                // Android 12 multi location Bluetooth permission support 
                if (await _viewModel.VerifyBluetoothPermsAndroid12() == false)
                {
                    return;
                }

                // Check Location Is allowed
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();

                bool alwaysDenied = false;

                // On iOS a Denied status is final: no new request is made, and the alert uses the
                // always-denied text.
                if (permissionStatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    alwaysDenied = true;
                    _viewModel.IsConnected = false;
                }
                else if (permissionStatus != PermissionStatus.Granted)
                {
                    // Captured before the flag is cleared below. On the first Android request no
                    // rationale has been shown yet, and this keeps that case from counting as
                    // always denied.
                    bool firstDroid = firstLocationPrermissionRequest && DeviceInfo.Platform == DevicePlatform.Android;

                    Analytics.TrackEvent("BluetoothLELocationNeeded");

                    // Device not permitted to get to Location, therefore ask for permission
                    var showRationale = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse);
                    
                    if (showRationale)
                    {
                        Analytics.TrackEvent("BluetoothLELocationRequested");
                        await DisplayAlert(DraveBex.Resources.Lang.BluetoothLELocationRequestedTitle, DraveBex.Resources.Lang.BluetoothLELocationRequestedBody, "OK");
                    }

                    // Prompt to allow permission and request result
                    permissionStatus = await CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();

                    if (permissionStatus == PermissionStatus.Granted)
                    {
                        Analytics.TrackEvent("BluetoothLELocationGranted");
                    }
                    else if (permissionStatus == PermissionStatus.Denied)
                    {
                        // We want to know if we were already denied access and we should show the location dialog but we don't.
                        if ((!showRationale && !firstDroid) || !await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse))
                        {
                            alwaysDenied = true;
                            _viewModel.IsConnected = false;
                        }
                    }

                    firstLocationPrermissionRequest = false;
                }

                // Granted, and any status not listed here, fall through to the scan.
                switch (permissionStatus)
                {
                    default:
                        break;
                    case PermissionStatus.Unknown:
                        Analytics.TrackEvent("BluetoothLELocationUnknown");
                        return;
                    case PermissionStatus.Granted:
                        break;
                    case PermissionStatus.Denied:
                    case PermissionStatus.Restricted:
                        await DisplayAlert(DraveBex.Resources.Lang.BluetoothLELocationDeniedTitle, alwaysDenied ? DraveBex.Resources.Lang.BluetoothLELocationAlwaysDeniedBody : DraveBex.Resources.Lang.BluetoothLELocationDeniedBody, "OK");
                        Analytics.TrackEvent(permissionStatus == PermissionStatus.Denied ? "BluetoothLELocationDenied" : "BluetoothLELocationRestricted");
                        _viewModel.IsConnected = false;
                        return;
                    case PermissionStatus.Disabled:
                        await DisplayAlert(DraveBex.Resources.Lang.BluetoothLELocationDisabledTitle, DraveBex.Resources.Lang.BluetoothLELocationDisabledBody, "OK");
                        _viewModel.IsConnected = false;
                        Analytics.TrackEvent("BluetoothLELocationDisabled");
                        return;
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("BluetoothLE", "LocationPermissionRequestError");
                Crashes.TrackError(ex, attributes);
            }

            _viewModel.ScanClicked();
        }

        protected override void OnDisappearing()
        {
            // Only iOS deselects the cutter here; every platform stops the scan.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _viewModel.DeselectCutter();
            }
            _viewModel.StopBluetoothScan();
        }
	}
}
