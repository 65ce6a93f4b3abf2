/*
 * Plays a Tween tree while the layer is on a page: being added starts it, while being removed or
 * having Animation replaced stops it. Each run gets a fresh TweenContext held in running, which
 * keeps a second run from starting beside it, and the tween inherits the stage's binding context.
 */
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// A layer on which Animation plays: it starts when the stage is put on a page and stops when it is taken off.
    /// The tweens get the stage's binding context unless they have their own.
    /// </summary>
    public class AnimationStage : AbsoluteLayout
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(Tween), typeof(AnimationStage),
            propertyChanged: (bindable, oldValue, newValue) => ((AnimationStage)bindable).OnAnimationChanged((Tween)newValue));

        /// <summary>
        /// The context of the run in progress, or null when nothing plays.
        /// </summary>
        private TweenContext running;

        public Tween Animation
        {
            get => (Tween)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Animation != null)
                SetInheritedBindingContext(Animation, BindingContext);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
                Stop();
            else
                Start();
        }

        private void OnAnimationChanged(Tween animation)
        {
            // The old run is stopped and running cleared first, so the Start below is not blocked
            // by it.
            Stop();
            if (animation != null)
                SetInheritedBindingContext(animation, BindingContext);
            if (Parent != null)
                Start();
        }

        private async void Start()
        {
            // While a run is in progress, further parent or property changes do not start another
            // one.
            if (Animation == null || running != null)
                return;
            var context = running = new TweenContext(this);
            try
            {
                await Animation.RunAsync(context, null);
            }
            finally
            {
                // A run that was stopped and replaced must not clear the newer run's context, so
                // only the run that still owns running resets it.
                if (running == context)
                    running = null;
            }
        }

        private void Stop()
        {
            // Stopping marks the context stopped and releases any user wait, so the awaited
            // RunAsync can finish.
            running?.Stop();
            running = null;
        }
    }
}
