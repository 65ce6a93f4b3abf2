/*
 * Drives the app's side menu: RunMenuCommandAsync sends each menu item id to navigation, settings
 * resets, cache clearing, or browser and store actions. Through IPersistentViewModel, Save records
 * whether a non-anonymous user was signed in. RestoreAsync then signs the most recently used
 * library back in when that flag is true. IsBusy is raised around the slow network steps so the
 * view can show progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json.Linq;
using Plugin.StoreReview;
using DraveBex.Cloud;
using DraveBex.Cutting;
using DraveBex.Models;
using DraveBex.Navigation;
using DraveBex.Resources;
using DraveBex.Settings;
using DraveBex.ViewModels.BluetoothLE;
using DraveBex.ViewModels.Intro;
using DraveBex.ViewModels.Login;
using Acr.UserDialogs;
using ValdaNex;
using SkiaSharp;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.AppState;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http;

namespace DraveBex.ViewModels.Arrange
{
    partial class FlyoutViewModel : ViewModelBase, IPersistentViewModel
    {
        private readonly ICloud cloud;
        private readonly ISettings settings;
        private readonly ICutJobManager cutJobManager;

        /// <summary>
        /// Resolved once, when the instance is built, through a named registration key.
        /// </summary>
        private readonly INavigationService masterDetailNavigationService =
            ViewModelLocator.Resolve<INavigationService>("MasterDetailNavigationService");
        [ObservableProperty]
        bool isBusy;
	    public FlyoutViewModel(ICloud cloud, ICutJobManager cutJobManager, ISettings settings)
        {
            this.cloud = cloud;
            this.settings = settings;
            this.cutJobManager = cutJobManager;
        }

	    Task<bool> SignOutAsync()
        {
            var login = new DraveBex.Cloud.Login(this.cloud);
            return login.LogoutAsync();
	    }

        /// <summary>
        /// The toast has an unlimited duration, so it stays up until the using block disposes it
        /// after both cache calls finish. The fonts cache folder is deleted first, synchronously,
        /// before the toast appears. The library cache is then flushed before the cloud cache is
        /// cleared.
        /// </summary>
        async Task ClearCacheAsync()
        {
            var toastConfig = new ToastConfig(Lang.ClearingCache)
            {
                Duration = TimeSpan.MaxValue
            };

            var fontsDirectory = Path.Combine(FileSystem.CacheDirectory, "fonts");
            if (Directory.Exists(fontsDirectory))
            {
                Directory.Delete(fontsDirectory, true);
            }

            using (UserDialogs.Instance.Toast(toastConfig))
            {
                await cloud.CurrentLibrary.ClearCacheAndFlushAsync();
                await cloud.ClearCacheAsync();
            }

        }
        /// <summary>
        /// Forwards the return both to the current detail page's view model, if one exists, and to
        /// the flyout page's view model.
        /// </summary>
        public override void OnComeBack()
        {
            masterDetailNavigationService.CurrentPageViewModel?.OnComeBack();
            NavigationService.FlyoutPageViewModel.OnComeBack();
        }

        public async Task RunMenuCommandAsync(object item)
        {
            // The item is cast with as, so anything other than a LibraryMenuItem gives null and
            // reading Id throws. An id that matches no case does nothing.
            var data = item as LibraryMenuItem;
            var id = data.Id;
            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
            {
                // Time for transition to close
                await Task.Delay(100);
            }
            switch (id)
            {
                case "SignIn":
                    await NavigationService.NavigateToLoginAsync();
                    break;
                case "SwitchUser":
                    await NavigationService.NavigateToAsync<SwitchUserViewModel>(false);
                    break;
                case "ReplayOverview":
                    await NavigationService.NavigateToAsync<OverViewModel>(id);
                    break;
                case "TermsOfUse":
                    await NavigationService.NavigateToAsync<HtmlViewModel>();
                    break;
                case "BluetoothSettings":
                    await NavigationService.NavigateToAsync<BluetoothLEViewModel>("FlyoutViewModel");
                    break;
                case "DefaultMachine":
                    await NavigationService.NavigateToAsync<ChooseViewModel>("FlyoutViewModel");
                    break;
                // Nulling MatSize and MediaSize returns media to automatic selection, because a
                // null MediaSize is read as "media_automatic". The active job's mat is then reset
                // for its cutter, and the known Bluetooth devices and the last connected cutter
                // are forgotten.
                case "ResetDefaults":
                    settings.MatSize = null;
                    settings.MediaSize = null;
                    settings.RememberFontsConsent = false;
                    settings.UseGoogleFonts = false;
                    cutJobManager.ActiveCutJob.SetDefaultMatForCutter();
                    settings.KnownBTDevices = new List<string>();
                    settings.LastConnectedCutter = null;
                    break;
                case "Help":
                    await OpenHelpAsync("silhouette-go-help");
                    break;
                case "ResetCache":
                    await ClearCacheAsync();
                    break;
                case "SDSInApp":
                    await Browser.OpenAsync("https://www.craftshop.example/", new BrowserLaunchOptions
                    {
                        LaunchMode = BrowserLaunchMode.SystemPreferred,
                        TitleMode = BrowserTitleMode.Show,
                        PreferredToolbarColor = Color.AliceBlue,
                        PreferredControlColor = Color.Violet,
                    });
                    break;
                case "SDSOutApp":
                    // The store token is sent in the query string only for a signed-in user with a
                    // non-empty token; otherwise the plain store page opens.
                    if (cloud.CurrentLibrary.IsUserLoggedIn && !string.IsNullOrEmpty(cloud.CurrentLibrary.StoreToken))
                    {
                        await Browser.OpenAsync($"https://www.craftshop.example/api-sign-in?token=" +
                        $"{cloud.CurrentLibrary.StoreToken}");
                    }
                    else
                    {
                        await Browser.OpenAsync("https://www.craftshop.example/");
                    }
                    break;
                case "SendFeedback":
                    await Browser.OpenAsync("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID/viewform?usp=sf_link");
                    break;
                case "Rate":
                    var packageInfo = DependencyService.Get<ICrossPackageInfo>();
                    var packageName = packageInfo.PackageName;
                    // On iOS the review page needs the numeric App Store track id, so the bundle
                    // id is looked up first with a 40-second timeout, reading results[0].trackId.
                    // Other platforms pass the package name unchanged.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // get app id
                        using (var httpClient = new HttpClient())
                        {
                            IsBusy = true;
                            try
                            {
                                httpClient.Timeout = TimeSpan.FromSeconds(40);

                                var uri = $"https://itunes.apple.com/lookup?bundleId={packageName}";
                                using (var response = await httpClient.GetAsync(uri))
                                {
                                    var json = await response.Content.ReadAsStringAsync();
                                    packageName = JObject.Parse(json)["results"][0]["trackId"].ToString();
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure here, whether a network error, a timeout or a
                                // response without results, leaves the switch, so no review page
                                // opens. The finally block still clears IsBusy.
                                break;
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        }
                    }
                    CrossStoreReview.Current.OpenStoreReviewPage(packageName);
                    break;
            }
        }

        /// <summary>
        /// Expects the "IsUserLoggedIn" key that Save writes; a missing key throws
        /// KeyNotFoundException. bool.Parse accepts the "True"/"False" text that bool.ToString
        /// produces. The silent sign-in runs only when a most recently used library exists.
        /// </summary>
        public async Task RestoreAsync(IDictionary<string, string> bag)
        {
            if (bool.Parse(bag["IsUserLoggedIn"]) && cloud.MostRecentlyUsedLibrary != null)
            {
                IsBusy = true;
                var login = new DraveBex.Cloud.Login(cloud);
                await login.LoginAsync(cloud.MostRecentlyUsedLibrary, true, true);
                IsBusy = false;
            }
        }

        public async Task Save(IDictionary<string, string> bag)
        {
            // Stores the flag as bool.ToString text, which RestoreAsync parses back.
            bag["IsUserLoggedIn"] = (!cloud.CurrentUserIsAnonymous).ToString();
        }
    }
}
