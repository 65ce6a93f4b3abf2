/*
 * Composes tweens: a group holds child tweens, hands them its binding context when they are added
 * or when its own context changes, and takes its run list from Children or from PrototypeGroup.
 * ParallelTween starts its non-TweenView steps together and waits for all of them, while
 * SequentialTween awaits each in turn, last to first when run backwards. In both, a TweenView step
 * is awaited on its own and its View becomes the target of the steps after it. InteractiveSequence
 * can instead build one tween per ItemsSource item from ItemTemplate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// Tweens run together or one after another. A TweenTarget among them places its view, which the tweens
    /// after it animate. PrototypeGroup (a group, or a DataTemplate of one) gives the tweens instead of Children.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public abstract class TweenGroup : Tween
    {
        protected TweenGroup()
        {
            var children = new ObservableCollection<Tween>();
            children.CollectionChanged += (sender, e) =>
            {
                // NewItems is null for a removal or a reset, hence the empty fallback.
                foreach (Tween child in e.NewItems ?? new Tween[0])
                    SetInheritedBindingContext(child, BindingContext);
            };
            Children = children;
        }

        public IList<Tween> Children { get; }

        public object PrototypeGroup { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in Children)
                SetInheritedBindingContext(child, BindingContext);
        }

        internal IList<Tween> Steps()
        {
            // A shared group's Children are used as they are, so every group pointing at it runs
            // the same tween objects; a DataTemplate makes fresh tweens on each call instead.
            if (PrototypeGroup is TweenGroup group)
                return group.Children;
            if (PrototypeGroup is DataTemplate template)
            {
                // The template must produce a TweenGroup, or this cast throws.
                var content = (TweenGroup)template.CreateContent();
                SetInheritedBindingContext(content, BindingContext);
                return content.Children;
            }
            return Children;
        }
    }

    public class ParallelTween : TweenGroup
    {
        internal override async Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            var running = new List<Task>();
            foreach (var step in Steps())
            {
                // A placed view must exist before the tweens after it start, so a TweenView is
                // awaited inline even here, and it is not given reverse.
                if (step is TweenView tweenView)
                {
                    await tweenView.RunAsync(context, target);
                    target = tweenView.View;
                }
                else
                {
                    running.Add(step.RunAsync(context, target, reverse));
                }
            }
            // With no started steps this completes at once.
            await Task.WhenAll(running);
        }
    }

    public class SequentialTween : TweenGroup
    {
        internal override async Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            // Backwards, the target handed on is still the View of the TweenView run most
            // recently.
            var steps = reverse ? Steps().Reverse() : Steps();
            foreach (var step in steps)
            {
                await step.RunAsync(context, target, reverse);
                if (step is TweenView tweenView)
                    target = tweenView.View;
            }
        }
    }

    /// <summary>
    /// Tweens one after another, meant to wait for the user between them (Pause). With ItemsSource and
    /// ItemTemplate it runs, for each item, the tween that the template makes with the item as its binding context.
    /// </summary>
    public class InteractiveSequence : SequentialTween
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(InteractiveSequence));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        internal override async Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            // Without both ItemsSource and ItemTemplate it behaves as a plain SequentialTween.
            if (ItemsSource == null || ItemTemplate == null)
            {
                await base.RunOnceAsync(context, target, reverse);
                return;
            }
            // The items are copied to a list first, so the source can change during a long run
            // without breaking the loop.
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                // Each item gets a new tween from the template, bound to that item; the template
                // must produce a Tween.
                var tween = (Tween)ItemTemplate.CreateContent();
                tween.BindingContext = item;
                await tween.RunAsync(context, target, reverse);
            }
        }
    }
}
