using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    public enum RepeatMode
    {
        Restart,
        PingPong
    }

    /// <summary>
    /// A step of a stage's animation, run on a target view (the view of the last TweenTarget before it,
    /// or TargetSource). It waits Delay ms, runs Length ms with Easing, Repeats times (PingPong runs every
    /// other time backwards), then waits for the user when Pause is set. The user's continue (a tap, see
    /// ContinueAnimationBehavior) stops the repeats of an IsCancelable tween.
    /// </summary>
    public abstract class Tween : BindableObject
    {
        private static int animationCount;
        private TweenContext context;

        public event EventHandler Ended;

        public VisualElement CurrentAnimationTarget { get; private set; }
        public uint Delay { get; set; }
        public uint Length { get; set; } = 250;
        public Easing Easing { get; set; } = Easing.Linear;
        public RepeatMode RepeatMode { get; set; }
        public int Repeats { get; set; }
        public bool IsCancelable { get; set; }
        public bool Pause { get; set; }
        public object TargetSource { get; set; }
        public bool RemoveTargetAtTheEnd { get; set; }

        /// <summary>Goes on from where the running animation waits for the user.</summary>
        public void Continue()
        {
            context?.Continue();
        }

        internal async Task RunAsync(TweenContext context, VisualElement target, bool reverse = false)
        {
            if (context.IsStopped)
                return;
            this.context = context;
            target = (TargetSource as TweenView)?.View ?? TargetSource as VisualElement ?? target;
            CurrentAnimationTarget = target;
            var userContinue = Pause || IsCancelable ? context.Arm() : null;
            if (Delay > 0)
                await AnimateAsync(context.Stage, new Animation(v => { }), Delay, Easing.Linear);
            for (int i = 0; i < Math.Max(1, Repeats) && !context.IsStopped; i++)
            {
                if (IsCancelable && userContinue.IsCompleted)
                    break;
                await RunOnceAsync(context, target, reverse != (RepeatMode == RepeatMode.PingPong && i % 2 == 1));
            }
            if (Pause)
                await userContinue;
            if (RemoveTargetAtTheEnd && target is View view && view.Parent is Layout<View> layout)
                layout.Children.Remove(view);
            Ended?.Invoke(this, EventArgs.Empty);
        }

        internal abstract Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse);

        internal static Task AnimateAsync(IAnimatable owner, Animation animation, uint length, Easing easing, string name = null)
        {
            var done = new TaskCompletionSource<bool>();
            animation.Commit(owner, name ?? "Tween" + Interlocked.Increment(ref animationCount), 16, Math.Max(1, length), easing,
                (value, cancelled) => done.TrySetResult(!cancelled));
            return done.Task;
        }
    }

    /// <summary>
    /// One run of a stage's animation: the stage, and the user's continue that paused tweens wait for.
    /// </summary>
    internal class TweenContext
    {
        private TaskCompletionSource<bool> userContinue = new TaskCompletionSource<bool>();

        public TweenContext(AnimationStage stage)
        {
            Stage = stage;
            userContinue.SetResult(true);
        }

        public AnimationStage Stage { get; }

        public bool IsStopped { get; private set; }

        // The wait of the tween that starts now; tweens inside it share it.
        public Task Arm()
        {
            if (userContinue.Task.IsCompleted)
                userContinue = new TaskCompletionSource<bool>();
            return userContinue.Task;
        }

        public void Continue()
        {
            userContinue.TrySetResult(true);
        }

        public void Stop()
        {
            IsStopped = true;
            Continue();
        }
    }
}
