/*
 * Tweens that change one number, or a pair, of the target over time. ValueTween runs from
 * StartValue, or a value read from the target on a forward run, to EndValue, and back when
 * reversed; its subclasses only say which property to read and write. MoveTween does the same for
 * translation, with an end given as a fraction of the stage's size, and CollapseTween animates the
 * size requests while shifting translation so the chosen side stays in place. Each of them does
 * nothing when there is no target.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// Animates a number of the target from StartValue (when not given: from where it is) to EndValue;
    /// backwards it goes back to where it started.
    /// </summary>
    public abstract class ValueTween : Tween
    {
        /// <summary>
        /// The start recorded per target on a forward run, so a reversed run returns to that value
        /// rather than to wherever the target is now; the keys are weak, so targets can still be
        /// collected.
        /// </summary>
        private readonly ConditionalWeakTable<VisualElement, StrongBox<double>> starts = new ConditionalWeakTable<VisualElement, StrongBox<double>>();

        /// <summary>
        /// NaN means start from the target's current value.
        /// </summary>
        public double StartValue { get; set; } = double.NaN;
        public double EndValue { get; set; }

        internal abstract double Get(VisualElement target);

        internal abstract void Set(VisualElement target, double value);

        internal override Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            if (target == null)
                return Task.CompletedTask;
            double start = StartValue;
            if (double.IsNaN(start))
            {
                // A forward run always re-reads and records the current value; a reverse run
                // reuses the record and reads the target only when there is none. For example
                // opacity 0.3 tweened to 1: the forward run stores 0.3, and the reverse run
                // animates from 1 back to 0.3.
                if (!reverse || !starts.TryGetValue(target, out var started))
                    starts.AddOrUpdate(target, started = new StrongBox<double>(Get(target)));
                start = started.Value;
            }
            // Reversed, the two ends swap, so PingPong repeats go back and forth between them.
            double from = reverse ? EndValue : start, to = reverse ? start : EndValue;
            return AnimateAsync(target, new Animation(v => Set(target, v), from, to), Length, Easing);
        }
    }

    public class OpacityTween : ValueTween
    {
        internal override double Get(VisualElement target) => target.Opacity;
        internal override void Set(VisualElement target, double value) => target.Opacity = value;
    }

    public class TranslationXTween : ValueTween
    {
        internal override double Get(VisualElement target) => target.TranslationX;
        internal override void Set(VisualElement target, double value) => target.TranslationX = value;
    }

    public class TranslationYTween : ValueTween
    {
        internal override double Get(VisualElement target) => target.TranslationY;
        internal override void Set(VisualElement target, double value) => target.TranslationY = value;
    }

    public class ScaleTween : ValueTween
    {
        internal override double Get(VisualElement target) => target.Scale;
        internal override void Set(VisualElement target, double value) => target.Scale = value;
    }

    /// <summary>
    /// Moves the target (by its translation) to EndValue, given as a fraction of the stage's size.
    /// </summary>
    public class MoveTween : Tween
    {
        private readonly ConditionalWeakTable<VisualElement, StrongBox<Point>> starts = new ConditionalWeakTable<VisualElement, StrongBox<Point>>();

        public Point EndValue { get; set; }

        internal override Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            if (target == null)
                return Task.CompletedTask;
            // EndValue is scaled by the stage size, so (0.5, 0.25) on a 400 x 800 stage gives a
            // translation of (200, 200); a negative stage size counts as 0.
            var end = new Point(EndValue.X * Math.Max(0, context.Stage.Width), EndValue.Y * Math.Max(0, context.Stage.Height));
            // As in ValueTween, the starting translation is recorded on forward runs and reused on
            // reverse ones.
            if (!reverse || !starts.TryGetValue(target, out var started))
                starts.AddOrUpdate(target, started = new StrongBox<Point>(new Point(target.TranslationX, target.TranslationY)));
            Point from = reverse ? end : started.Value, to = reverse ? started.Value : end;
            return AnimateAsync(target, new Animation(v =>
            {
                target.TranslationX = from.X + (to.X - from.X) * v;
                target.TranslationY = from.Y + (to.Y - from.Y) * v;
            }), Length, Easing);
        }
    }

    /// <summary>
    /// Shrinks (or grows) the target to EndWidth x EndHeight, keeping the side that EndHorizontalPosition and
    /// EndVerticalPosition name; HideContent hides the content of a content view (e.g. a bubble's text) first.
    /// </summary>
    public class CollapseTween : Tween
    {
        public bool HideContent { get; set; }
        public double EndWidth { get; set; }
        public double EndHeight { get; set; }
        public LayoutAlignment EndHorizontalPosition { get; set; } = LayoutAlignment.Center;
        public LayoutAlignment EndVerticalPosition { get; set; } = LayoutAlignment.Center;

        internal override Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            if (target == null)
                return Task.CompletedTask;
            // The content is hidden before the size starts to change, and this tween never shows
            // it again.
            if (HideContent && target is ContentView contentView && contentView.Content != null)
                contentView.Content.IsVisible = false;
            // A negative Width or Height (not yet laid out) falls back to the size request, at
            // least 0.
            double width = target.Width >= 0 ? target.Width : Math.Max(0, target.WidthRequest);
            double height = target.Height >= 0 ? target.Height : Math.Max(0, target.HeightRequest);
            double x = target.TranslationX, y = target.TranslationY;
            // The factor is the share of the size change added to the translation: 0 keeps the
            // leading edge, 1 the trailing edge, 0.5 the centre. For example, width 200 shrinking
            // to 50 with End shifts the translation by 150 at the end.
            double fx = Factor(EndHorizontalPosition), fy = Factor(EndVerticalPosition);
            return AnimateAsync(target, new Animation(v =>
            {
                double w = width + (EndWidth - width) * v, h = height + (EndHeight - height) * v;
                target.WidthRequest = w;
                target.HeightRequest = h;
                target.TranslationX = x + (width - w) * fx;
                target.TranslationY = y + (height - h) * fy;
            }), Length, Easing);
        }

        private static double Factor(LayoutAlignment alignment)
        {
            return alignment == LayoutAlignment.Start ? 0 : alignment == LayoutAlignment.End ? 1 : 0.5;
        }
    }
}
