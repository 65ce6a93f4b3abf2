using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Animations
{
    /// <summary>
    /// A step that puts a view on the stage; the tweens after it animate that view.
    /// </summary>
    public abstract class TweenView : Tween
    {
        public View View { get; protected set; }
    }

    /// <summary>
    /// Puts Value on the stage: the view itself, or the view that Template makes with Value as its binding
    /// context. With AnchorView it is placed by that view: AnchorViewX/Y from -1 to 1 centre it on that
    /// fraction of the anchor, larger values leave that gap after the anchor, smaller ones before it.
    /// Without AllowCropping it is kept inside the stage.
    /// </summary>
    [ContentProperty(nameof(Value))]
    public class TweenTarget : TweenView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(TweenTarget));

        public static readonly BindableProperty AnchorViewProperty = BindableProperty.Create(
            nameof(AnchorView), typeof(VisualElement), typeof(TweenTarget));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public VisualElement AnchorView
        {
            get => (VisualElement)GetValue(AnchorViewProperty);
            set => SetValue(AnchorViewProperty, value);
        }

        public DataTemplate Template { get; set; }
        public double AnchorViewX { get; set; } = double.NaN;
        public double AnchorViewY { get; set; } = double.NaN;
        public bool AllowCropping { get; set; } = true;

        internal override Task RunOnceAsync(TweenContext context, VisualElement target, bool reverse)
        {
            var stage = context.Stage;
            if (View == null || View.Parent != stage)
            {
                if (Template != null)
                {
                    View = (View)Template.CreateContent();
                    View.BindingContext = Value;
                }
                else
                {
                    View = Value as View ?? new Label { Text = Value?.ToString() };
                }
                stage.Children.Add(View);
            }
            if (AnchorView != null)
                Place(stage);
            return Task.CompletedTask;
        }

        private void Place(AnimationStage stage)
        {
            var anchor = Origin(AnchorView).Offset(-Origin(stage).X, -Origin(stage).Y);
            var bounds = AbsoluteLayout.GetLayoutBounds(View);
            var flags = AbsoluteLayout.GetLayoutFlags(View);
            double width = Size(bounds.Width, View.WidthRequest), height = Size(bounds.Height, View.HeightRequest);
            if (!double.IsNaN(AnchorViewX))
            {
                bounds.X = Coordinate(anchor.X, Size(AnchorView.Width, 0), AnchorViewX, width);
                flags &= ~AbsoluteLayoutFlags.XProportional;
            }
            if (!double.IsNaN(AnchorViewY))
            {
                bounds.Y = Coordinate(anchor.Y, Size(AnchorView.Height, 0), AnchorViewY, height);
                flags &= ~AbsoluteLayoutFlags.YProportional;
            }
            if (!AllowCropping)
            {
                bounds.X = Math.Max(0, Math.Min(bounds.X, Size(stage.Width, 0) - width));
                bounds.Y = Math.Max(0, Math.Min(bounds.Y, Size(stage.Height, 0) - height));
            }
            AbsoluteLayout.SetLayoutFlags(View, flags);
            AbsoluteLayout.SetLayoutBounds(View, bounds);
        }

        private static double Size(double size, double request) => size >= 0 ? size : Math.Max(0, request);

        private static double Coordinate(double start, double length, double offset, double size)
        {
            if (offset > 1)
                return start + length + offset;
            if (offset < -1)
                return start + offset - size;
            return start + offset * length - size / 2;
        }

        // Where the element is in the window.
        internal static Point Origin(VisualElement element)
        {
            double x = 0, y = 0;
            for (Element e = element; e is VisualElement visual; e = e.Parent)
            {
                x += visual.X + visual.TranslationX;
                y += visual.Y + visual.TranslationY;
                if (e.Parent is ScrollView scrollView)
                {
                    x -= scrollView.ScrollX;
                    y -= scrollView.ScrollY;
                }
            }
            return new Point(x, y);
        }
    }
}
