/*
 * Animates a ScrollView's offset from where it is to a point: EndValue, or the smallest scroll
 * that brings ElementToMakeVisible fully into view. Without Target it uses the nearest ScrollView
 * above that element. Play runs it outside any stage, and the animation is committed on the scroll
 * view under a name tied to this instance so that Cancel can abort it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// Scrolls Target (or the scroll view around ElementToMakeVisible) to EndValue, or just far enough to show
    /// ElementToMakeVisible. Play runs it on its own; Cancel stops it.
    /// </summary>
    public class ScrollTween : Tween
    {
        public static readonly BindableProperty ElementToMakeVisibleProperty = BindableProperty.Create(
            nameof(ElementToMakeVisible), typeof(VisualElement), typeof(ScrollTween));

        /// <summary>
        /// The scroll view of the latest run, kept for Cancel.
        /// </summary>
        private ScrollView scrolling;

        public Point EndValue { get; set; }

        public ScrollView Target { get; set; }

        public VisualElement ElementToMakeVisible
        {
            get => (VisualElement)GetValue(ElementToMakeVisibleProperty);
            set => SetValue(ElementToMakeVisibleProperty, value);
        }

        private string AnimationName => "ScrollTween" + GetHashCode();

        public Task Play()
        {
            return RunOnceAsync(null, null, false);
        }

        public void Cancel()
        {
            scrolling?.AbortAnimation(AnimationName);
        }

        internal override Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            var scrollView = Target;
            // The loop stops at the first ScrollView parent; with neither Target nor such a parent
            // the run ends at once.
            for (Element e = ElementToMakeVisible; scrollView == null && e != null; e = e.Parent)
                scrollView = e.Parent as ScrollView;
            if (scrollView == null)
                return Task.CompletedTask;
            var end = ElementToMakeVisible != null ? MakeVisible(scrollView, ElementToMakeVisible) : EndValue;
            // Start offsets are taken now; each frame scrolls, without its own animation, to the
            // point interpolated at v, e.g. from y 0 to 300 at v 0.5 it scrolls to 150.
            double x = scrollView.ScrollX, y = scrollView.ScrollY;
            scrolling = scrollView;
            return AnimateAsync(scrollView, new Animation(v =>
                scrollView.ScrollToAsync(x + (end.X - x) * v, y + (end.Y - y) * v, false)), Length, Easing, AnimationName);
        }

        private static Point MakeVisible(ScrollView scrollView, VisualElement element)
        {
            var at = TweenTarget.Origin(element);
            var content = TweenTarget.Origin(scrollView.Content);
            double left = at.X - content.X + scrollView.ScrollX, top = at.Y - content.Y + scrollView.ScrollY;
            double x = scrollView.ScrollX, y = scrollView.ScrollY;
            // Each axis moves only as far as needed: an element starting before the viewport is
            // scrolled to its start, one ending after it has its end aligned with the viewport's
            // end, otherwise the offset stays. For example left 500, width 100, x 0 and viewport
            // width 400 give x 200.
            if (left < x)
                x = left;
            else if (left + element.Width > x + scrollView.Width)
                x = left + element.Width - scrollView.Width;
            if (top < y)
                y = top;
            else if (top + element.Height > y + scrollView.Height)
                y = top + element.Height - scrollView.Height;
            return new Point(x, y);
        }
    }
}
