/*
 * Starts the Xamarin.Forms app. The constructor resolves shared services from ViewModelLocator,
 * merges a style dictionary chosen by screen size, and shows a splash page. OnStart initializes
 * the cloud service with the device id and loads font families. It then tries to restore saved app
 * state: on success it records a resume event for the top page, otherwise it prefetches resources
 * and shows the intro. The restoring flag, shared by OnStart and OnSleep, stops OnSleep from
 * saving while OnStart is still awaiting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using DraveBex.BluetoothLE;
using DraveBex.Cloud;
using DraveBex.Resources.Styles;
using DraveBex.Views;
using DraveBex.Views.Intro;
using BRADETO.XamarinFormsUtils.AppState;
using ValdaNex;
using TalnoZo.Text.FontManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DraveBex.Settings;

namespace DraveBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        ICloud cloud;
        ISettings settings;
        FontManager fontManager;

        readonly string deviceId;

		public static ISRTBluetoothManager BTManager;
		public static string WebStudio3File { get; set; }
		public static string WebMachineType { get; set; }
		public static bool LaunchedFromWeb { get; set; }
		public static bool HandledLaunchFromWeb { get; set; }

		/// <summary>
		/// Field initializers run before the constructor body, so the persistence service is
		/// resolved before InitializeComponent.
		/// </summary>
		private IAppStatePersistence persistence = ViewModels
			.ViewModelLocator.Resolve<IAppStatePersistence>();

		private bool restoring = false;

		public const string resourcePath = "DraveBex.Resources.Images";

		public const bool RestrictedMode = true;

		private const int smallWidthResolution = 768;
		private const int smallHeightResolution = 1280;
		private const int mediumWidthResolution = 1080;
		private const int mediumHeightResolution = 1920;

		public App (string deviceId)
        {
            // c.f. https://stackoverflow.com/questions/5770813/android-emulator-warning-on-setknownbrokenremotepid
            Log.Listeners.Add(new DelegateLogListener((arg1, arg2) => { }));

            InitializeComponent();
            PreventLinkerFromStrippingCommonLocalizationReferences();
			// Called after InitializeComponent so the XAML-defined resource dictionary exists when
			// the size-specific dictionary is merged into it.
			LoadStyles();

            this.deviceId = deviceId;

            cloud = ViewModels.ViewModelLocator.Resolve<ICloud>();
			// The entry filter is attached here, before OnStart awaits cloud.InitializeAsync.
			cloud.EntryFilter = ViewModels.ViewModelLocator.Resolve<ILibraryFilterSortCache>();
            BTManager = ViewModels.ViewModelLocator.Resolve<ISRTBluetoothManager>();
            fontManager = ViewModels.ViewModelLocator.Resolve<FontManager>();
            settings = ViewModels.ViewModelLocator.Resolve<ISettings>();

			var splashPage = new SplashView();
			NavigationPage.SetHasNavigationBar(splashPage, false);
			// The splash page stays in place until OnStart either restores the saved navigation or
			// replaces MainPage with IntroView.
			MainPage = new NavigationPage(splashPage);
        }

        // See: https://docs.microsoft.com/en-us/xamarin/ios/deploy-test/linker-behavior?tabs=windows#common-localization-apis
        // We want to be able to access DateTimeOffset.ParseExact (via DateToStringConverter using the "O" format string).
        // But a bug in the Mono linker in version 6.12.3.84 seems to be stripping parse methods from .Net framework calendars unless the calendars are explicitly instantiated.
        // https://github.com/mono/linker/issues/958
        void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            new ChineseLunisolarCalendar();
            new GregorianCalendar();
            new HebrewCalendar();
            new HijriCalendar();
            new JapaneseCalendar();
            new JapaneseLunisolarCalendar();
            new JulianCalendar();
            new KoreanCalendar();
            new KoreanLunisolarCalendar();
            new PersianCalendar();
            new TaiwanCalendar();
            new TaiwanLunisolarCalendar();
            new ThaiBuddhistCalendar();
            new UmAlQuraCalendar();
        }

        protected override async void OnStart ()
		{
			// Set before the first await, so a sleep that arrives during startup does not save
			// half-restored state.
			restoring = true;

			await cloud.InitializeAsync (deviceId);

			// The cached font folder is registered before the families are reset and cached.
			fontManager.AddFolder(Path.Combine(FileSystem.CacheDirectory, "fonts"), "cloud");
			await fontManager.ResetAndCacheFamilies(settings.UseGoogleFonts);

            bool restored = await this.persistence.RestoreAsync();
			if (restored)
            {
				try
				{
                    // The last entry of the navigation stack is the top page. If the stack is
                    // empty the index is -1, and the resulting exception is swallowed so startup
                    // continues.
                    var stack = Current.MainPage.Navigation.NavigationStack;
					ViewModels.ViewModelBase.TrackNavigationEvent
						(stack[stack.Count - 1], "resume");
				}
				catch (Exception)
				{ }
			}
            else
            {
				ViewModels.ViewModelLocator.PrefetchResources();
                // The start event is recorded against the splash-hosting page before it is
                // replaced.
                ViewModels.ViewModelBase.TrackNavigationEvent(MainPage, "start");
                MainPage = new IntroView();
			}

			// Runs on both the restored and the fresh-start paths before the restoring flag is
			// cleared.
			ViewModels.ViewModelLocator.OnStart ();
			restoring = false;
		}

		protected override void OnSleep ()
		{
			if (!this.restoring)
				this.persistence.Save ();
		}

		protected override void OnResume ()
		{
			this.persistence.Reset();
		}

		void LoadStyles() {
			switch (WhatDeviceType()) {
				case DeviceType.Small: {
					resourceDictionary.MergedDictionaries.Add (SmallDevicesStyle.SharedInstance);
					break;
				}
				case DeviceType.Medium: {
					resourceDictionary.MergedDictionaries.Add (MediumDevicesStyle.SharedInstance);
					break;
				}
				case DeviceType.Large: {
					resourceDictionary.MergedDictionaries.Add (LargeDevicesStyle.SharedInstance);
					break;
				}
			}
		}

		public enum DeviceType {
			Small,
			Medium,
			Large
		}

		/// <summary>
		/// Both dimensions, in pixels, must fit within a tier's limits. For example, 720x1600 fails
		/// Small because its height exceeds 1280 and becomes Medium, while 1440x2560 becomes Large.
		/// Orientation matters: a 1920x1080 landscape reading has width 1920 above 1080, so it
		/// becomes Large.
		/// </summary>
		public static DeviceType WhatDeviceType() {
			var displayInfo = DeviceDisplay.MainDisplayInfo;
			var width = displayInfo.Width;
			var height = displayInfo.Height;

			if (width <= smallWidthResolution && height <= smallHeightResolution)
				return DeviceType.Small;
			if (width <= mediumWidthResolution && height <= mediumHeightResolution)
				return DeviceType.Medium;
			return DeviceType.Large;
		}
	}
}
