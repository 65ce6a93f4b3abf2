// Stand-in for Plugin.CurrentActivity: tracks the activity in front and reports its life cycle.
using System;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public enum ActivityEvent { Created, Resumed, Paused, Destroyed, SaveInstanceState, Started, Stopped }

    public class ActivityEventArgs : EventArgs
    {
        internal ActivityEventArgs(Activity activity, ActivityEvent ev) { Activity = activity; Event = ev; }
        public ActivityEvent Event { get; }
        public Activity Activity { get; }
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        event EventHandler<ActivityEventArgs> ActivityStateChanged;
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        static readonly CurrentActivityImplementation current = new CurrentActivityImplementation();
        public static ICurrentActivity Current => current;
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        bool listening;

        public Activity Activity { get; set; }
        public event EventHandler<ActivityEventArgs> ActivityStateChanged;

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
            if (listening) return;
            listening = true;
            Activity.LifecycleChanged += (a, e, b) =>
            {
                ActivityEvent ev;
                switch (e)
                {
                    case LifecycleEvent.Created: ev = ActivityEvent.Created; Activity = a; break;
                    case LifecycleEvent.Started: ev = ActivityEvent.Started; Activity = a; break;
                    case LifecycleEvent.Resumed: ev = ActivityEvent.Resumed; Activity = a; break;
                    case LifecycleEvent.Paused: ev = ActivityEvent.Paused; break;
                    case LifecycleEvent.Stopped: ev = ActivityEvent.Stopped; break;
                    // Every other life-cycle event is reported as Destroyed, so SaveInstanceState
                    // is never raised here, unlike the plugin, which raises it when an activity
                    // saves its state.
                    default: ev = ActivityEvent.Destroyed; break;
                }
                ActivityStateChanged?.Invoke(this, new ActivityEventArgs(a, ev));
            };
        }
    }
}
