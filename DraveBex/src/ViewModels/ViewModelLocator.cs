/*
 * Holds the app-wide TinyIoC container, filled once in the static constructor with view models,
 * services and a shared FontManager. Resolve wrappers expose it to the rest of the app. The
 * AutoWireViewModel attached property finds a view's view model by name, resolves it from the
 * container and sets it as BindingContext. OnStart passes the start call on to every registered
 * navigation service.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;

using Xamarin.Forms;

using BRADETO.XamarinFormsUtils.Localization;
using TinyIoC;
using BRADETO.XamarinFormsUtils.AppState;
using TalnoZo.Text.FontManager;
using ValdaNex;
using DraveBex.Navigation;
using DraveBex.BluetoothLE;
using DraveBex.Settings;
using DraveBex.ViewModels.Intro;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels.CameraTrace;
using DraveBex.ViewModels.Send;
using DraveBex.Cutting;
using DraveBex.Cloud;
using DraveBex.Resources;

namespace DraveBex.ViewModels
{
    public static class ViewModelLocator
    {
        private static readonly TinyIoCContainer _container;

        /// <summary>
        /// Defaults to false. The change callback runs on any value change and does not read the
        /// new value, so switching back to false also rewires.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutoWireViewModelChanged);

        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutoWireViewModelProperty, value);
        }

        public static bool UseMockService { get; set; }

        static ViewModelLocator()
        {
            _container = new TinyIoCContainer();

            //view models
            _container.Register<ChooseViewModel>();
            _container.Register<ChoosePopupViewModel>();
            // AsSingleton makes every resolve of SplashViewModel return the same instance.
            _container.Register<SplashViewModel>().AsSingleton();

            _container.Register<ArrangeViewModel>();

            _container.Register<CameraTraceViewModel>();

            _container.Register<MakeItViewModel>();

            // Resolving this Func gives a delegate that builds a CloudLibrary from the cloud,
            // email and user id.
            _container.Register<Func<ICloud, string, long, ICloudLibrary> >((c, email, userId) => CloudLibrary.Create(c, email, userId));

            //services
            _container.Register<IAppStatePersistence, AppStatePersistence>();
            _container.Register<INavigationService, NavigationService>();
            // Named registration, reached with Resolve<T>("MasterDetailNavigationService") and by
            // ResolveAll in OnStart along with the unnamed one.
            _container.Register<INavigationService, MasterDetailNavigationService>("MasterDetailNavigationService");
            _container.Register<ISettings, Settings.Settings>();

            _container.Register<ITranslator, Translator>();
            // The instance is taken from DependencyService once, when this static setup runs.
            _container.Register<ISRTBluetoothManager>(DependencyService.Get<ISRTBluetoothManager>());

            _container.Register<ICloud, ValdaNex.Cloud>();
            _container.Register<ICloudCache, CloudCache>();
            _container.Register<ICloudTasks, CloudTasks>();
            _container.Register<IEmbeddedDesigns>(new EmbeddedDesigns(Resources.Design.ResourceManager, Resources.DesignThumb.ResourceManager));
            // The factory reads a "query" named parameter, so callers must pass
            // NamedParameterOverloads containing that key.
            _container.Register<ICloudEntryFilter>((c, p) => new QueryCloudEntryFilter(p["query"].ToString()));

            _container.Register<ILibraryFilterSortCache, LibraryFilterSortCache>();
            // AsMultiInstance makes each resolve build a new DesignDataProvider, unlike the other
            // interface registrations here.
            _container.Register<IDesignDataProvider, DesignDataProvider>().AsMultiInstance();
            _container.Register<IImmutableElementsCache, ImmutableElementsCache>();

            _container.Register<ICutJobManager, CutJobManager>();

            // One FontManager is built eagerly and shared by every resolve.
            FontManager fontManager = new FontManager();
            _container.Register<FontManager>(fontManager);
        }

        public static void UpdateDependencies(bool useMockServices)
        {
            if (useMockServices)
            {
                UseMockService = true;
            }
            else
            {
                UseMockService = false;
            }
        }

        public static void RegisterSingleton<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            _container.Register<TInterface, T>().AsSingleton();
        }

        public static T Resolve<T>() where T : class
        {
            return _container.Resolve<T>();
        }

        public static T Resolve<T>(NamedParameterOverloads parameter) where T : class
        {
            return _container.Resolve<T>(parameter);
        }

        public static T Resolve<T>(string name) where T : class
        {
            return _container.Resolve<T>(name);
        }

        public static void PrefetchResources()
        {
            if(Device.RuntimePlatform == Device.Android) {
                // On Android both views are built and discarded; the instances are not kept.
                new Views.Intro.OverView();
                new Views.Login.LoginView();
            }
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stopwatch = new System.Diagnostics.Stopwatch(); 
            stopwatch.Start();

            // Bindables that are not Elements are ignored.
            if (!(bindable is Element view))
            {
                return;
            }

            var viewType = view.GetType();
            // The view name maps to its view model: ".Views." becomes ".ViewModels." and "Model"
            // is appended. For example, DraveBex.Views.Login.LoginView becomes
            // DraveBex.ViewModels.Login.LoginViewModel.
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
            // The resulting name is assembly-qualified so Type.GetType looks in the view's
            // assembly; with no matching type, the view keeps its BindingContext.
            var viewModelName = string.Format(CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, viewAssemblyName);

            var viewModelType = Type.GetType(viewModelName);
            if (viewModelType == null)
            {
                return;
            }
            // Types without a registration here, such as LoginViewModel, rely on the container
            // building them from their constructors.
            var viewModel = _container.Resolve(viewModelType);
            view.BindingContext = viewModel;
            stopwatch.Stop();
        }

        public static void OnStart()
        {
            // Every INavigationService registration is resolved, named ones included, and each one
            // attaches its Popped handler.
            foreach (INavigationService navigationService in _container.ResolveAll<INavigationService>())
            {
                navigationService.OnStart();
            }
        }
    }
}
