/*
 * Base for the app's view models. It resolves navigation and translation services from
 * ViewModelLocator when constructed. It keeps the InitializeAsync parameter as a string that is
 * saved to and restored from a state bag under "page". It also provides help-page opening, page
 * analytics and an Android Bluetooth permission check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;

using Xamarin.Essentials;
using Xamarin.Forms;

using CommunityToolkit.Mvvm.ComponentModel;

using DraveBex.Navigation;
using DraveBex.Resources;
using BRADETO.XamarinFormsUtils.Localization;

namespace DraveBex.ViewModels
{
    public class ViewModelBase: ObservableObject
    {
        private static readonly Uri defaultHelpBase = new Uri("https://www.help.example/archives/");

        /// <summary>
        /// Holds the string form of the last InitializeAsync parameter, or null.
        /// </summary>
        protected string page;

        protected readonly INavigationService NavigationService;

        protected readonly ITranslator Translator;

        public ViewModelBase()
        {
            // Resolving from the static container first runs ViewModelLocator's static
            // registrations.
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
            Translator = ViewModelLocator.Resolve<ITranslator>();
        }

        public virtual Task InitializeAsync(object parameter)
        {
            page = parameter == null ? null : parameter.ToString();
            return Task.FromResult(true);
        }

        public virtual void OnComeBack() {
        }

        public Task DefaultRestoreAsync(IDictionary<string, string> bag)
        {
            // A missing key leaves strPage null, so the virtual InitializeAsync, overrides
            // included, gets null; otherwise it gets the saved string instead of the original
            // object.
            bag.TryGetValue("page", out string strPage);
            return InitializeAsync(strPage);
        }
        public void DefaultSave(IDictionary<string, string> bag)
        {
            if (page is object ) {
                // Nothing is written when page is null. With a standard Dictionary, Add throws if
                // "page" is already present.
                bag.Add("page", page);
            }
        }

        protected static Task OpenHelpAsync(string path)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The query is added before parsing, so a relative path carries it into the
                // combined URL.
                path += "?hide_top_nav=1";
            }

            if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri uri))
                return Task.CompletedTask;
            if (uri.IsAbsoluteUri)
            {
                // For absolute input only the path, without the query, is logged; the full URI is
                // still opened.
                path = uri.AbsolutePath;
            }
            else
            {
                // relative url, construct absolute url with default base
                if (!Uri.TryCreate(defaultHelpBase, uri, out uri))
                    return Task.CompletedTask;
            }
            Analytics.TrackEvent("Help", new Dictionary<string, string> { { "page", path } });
            return Browser.OpenAsync(uri);
        }

        private static void TrackNavigationEvent(string typeName, string endToTrim, string action)
        {
            // Names without the suffix are not tracked at all. "LoginViewModel" with "ViewModel"
            // yields the event "Page:Login".
            if (typeName.EndsWith(endToTrim))
            {
                typeName = typeName.Substring(0, typeName.Length - endToTrim.Length);
                Analytics.TrackEvent($"Page:{typeName}", new Dictionary<string, string>
                {
                    {"action", action}
                });
            }
        }
    
        public static void TrackNavigationEvent(Type viewModelType, string action)
        {
            TrackNavigationEvent(viewModelType.Name, "ViewModel", action);
        }
    
        public static void TrackNavigationEvent(Page view, string action)
        {
            TrackNavigationEvent(view.GetType().Name, "View", action);
        }

        public async Task<bool> VerifyBluetoothPermsAndroid12()
        {
            // With no service registered, and whenever the status is already Granted, true is
            // returned without prompting.
            DraveBex.BluetoothLE.IBluetoothPermission p = DependencyService.Get<DraveBex.BluetoothLE.IBluetoothPermission>(DependencyFetchTarget.GlobalInstance); 
            if (p != null) {
                PermissionStatus status = await p.CheckStatusAsync(); 
                if (status != PermissionStatus.Granted) {
                    var newStatus = await p.RequestAsync();
                    switch (newStatus) {
                        // Disabled, Restricted and Unknown show an alert but still return true;
                        // only Denied returns false.
                        case PermissionStatus.Disabled:
                        case PermissionStatus.Restricted:
                        case PermissionStatus.Unknown:
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Lang.BluetoothConnectUnavailable);
                            break;
                        case PermissionStatus.Denied:
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Lang.BluetoothConnectRejected);
                            return false;
                    }
                }
                return true;
            }
            return true;
        }
     }
}
