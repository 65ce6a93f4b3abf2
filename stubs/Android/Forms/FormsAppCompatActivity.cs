// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: hosts a Forms Application in
// an activity. LoadApplication makes it Application.Current and gives the custom renderers that
// are exported (ExportRenderer) to the elements of its pages; the activity's life cycle sends the
// application Start (create -> start), Sleep (pause -> stop) and Resume (restart -> start). Its pages'
// alerts and action sheets are answered by Dialogs; Platform shows its pages.
using System;
using System.Runtime.CompilerServices;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum State { None, OnCreate, OnStart, OnResume, OnPause, OnStop, OnRestart, OnDestroy }

        Xamarin.Forms.Application application;
        State previousState, currentState;
        static readonly System.Reflection.PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.DescendantAdded += (s, e) => AttachRenderers(e.Element);
            application.DescendantRemoved += (s, e) => DetachRenderer(e.Element);
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && application.MainPage != null) AttachRenderers(application.MainPage); };
            AttachRenderers(application);
            Dialogs.Subscribe(this, application);
            new Platform(application);
        }

        void AttachRenderers(Element element)
        {
            // An element with a renderer is platform-enabled: a page's alerts held back for the platform go
            // out, and layouts measure and lay out their children.
            var ve = element as VisualElement;
            if (ve != null)
                isPlatformEnabled.SetValue(ve, true);
            if (ve != null && !renderers.TryGetValue(ve, out _))
            {
                var type = Internals.Registrar.Registered.GetHandlerType(ve.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, this);
                    renderers.Add(ve, renderer);
                    renderer.SetElement(ve);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                AttachRenderers(child);
        }

        void DetachRenderer(Element element)
        {
            if (element is VisualElement ve && renderers.TryGetValue(ve, out var renderer))
            {
                renderers.Remove(ve);
                renderer.SetElement(null);
            }
        }

        void Enter(State state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            if (previousState == State.OnCreate && currentState == State.OnStart)
                application.SendStart();
            else if (previousState == State.OnRestart && currentState == State.OnStart)
                application.SendResume();
            else if (previousState == State.OnPause && currentState == State.OnStop)
                application.SendSleep();
        }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Enter(State.OnCreate); }
        protected override void OnStart() { base.OnStart(); Enter(State.OnStart); }
        protected override void OnResume() { base.OnResume(); Enter(State.OnResume); }
        protected override void OnPause() { base.OnPause(); Enter(State.OnPause); }
        protected override void OnStop() { base.OnStop(); Enter(State.OnStop); }
        protected override void OnRestart() { base.OnRestart(); Enter(State.OnRestart); }
        protected override void OnDestroy() { base.OnDestroy(); Enter(State.OnDestroy); }
    }
}
