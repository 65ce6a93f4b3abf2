using System.Collections.Specialized;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// Gives the layout's IsEnabled to each of its children, so disabling the layout disables what is in it.
    /// </summary>
    public class DisableableLayout : Behavior<Layout<View>>
    {
        protected override void OnAttachedTo(Layout<View> layout)
        {
            base.OnAttachedTo(layout);
            layout.PropertyChanged += OnLayoutPropertyChanged;
            layout.ChildAdded += OnChildAdded;
            Apply(layout);
        }

        protected override void OnDetachingFrom(Layout<View> layout)
        {
            layout.PropertyChanged -= OnLayoutPropertyChanged;
            layout.ChildAdded -= OnChildAdded;
            base.OnDetachingFrom(layout);
        }

        private void OnLayoutPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                Apply((Layout<View>)sender);
        }

        // A child added to an enabled layout keeps its own IsEnabled, which its triggers may already have set.
        private void OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child && !((Layout<View>)sender).IsEnabled)
                child.IsEnabled = false;
        }

        private static void Apply(Layout<View> layout)
        {
            foreach (var child in layout.Children)
                child.IsEnabled = layout.IsEnabled;
        }
    }
}
