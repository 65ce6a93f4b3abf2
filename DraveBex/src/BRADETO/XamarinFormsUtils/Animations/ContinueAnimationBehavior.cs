/*
 * Lets a tap move a paused animation on: the behavior adds one tap recognizer to the view it is
 * attached to, and each tap calls Continue on the Tween attached to that view. A view with no
 * attached Tween ignores taps.
 */
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// A tap on the view continues the animation given by the view's attached Tween (e.g. the stage's Animation).
    /// </summary>
    public class ContinueAnimationBehavior : Behavior<View>
    {
        public static readonly BindableProperty TweenProperty = BindableProperty.CreateAttached(
            "Tween", typeof(Tween), typeof(ContinueAnimationBehavior), null);

        /// <summary>
        /// One recognizer per behavior, the same instance that is removed again on detaching.
        /// </summary>
        private readonly TapGestureRecognizer tap = new TapGestureRecognizer();

        public ContinueAnimationBehavior()
        {
            // The Tween is read at tap time, so a later SetTween takes effect without reattaching.
            tap.Tapped += (sender, e) => GetTween((BindableObject)sender)?.Continue();
        }

        public static Tween GetTween(BindableObject view) => (Tween)view.GetValue(TweenProperty);

        public static void SetTween(BindableObject view, Tween value) => view.SetValue(TweenProperty, value);

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            view.GestureRecognizers.Add(tap);
        }

        protected override void OnDetachingFrom(View view)
        {
            view.GestureRecognizers.Remove(tap);
            base.OnDetachingFrom(view);
        }
    }
}
