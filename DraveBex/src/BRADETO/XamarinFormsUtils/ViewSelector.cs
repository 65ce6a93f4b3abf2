/*
 * Puts TrueView and FalseView in one Grid and flips their IsVisible from the bindable Index.
 * Setting either view, or Index, reruns Update.
 */
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// Shows TrueView while Index is true, FalseView otherwise. Both stay in the visual tree (the hidden one
    /// is invisible), so their bindings to ancestors keep working.
    /// </summary>
    [ContentProperty(nameof(TrueView))]
    public class ViewSelector : ContentView
    {
        public static readonly BindableProperty IndexProperty = BindableProperty.Create(
            nameof(Index), typeof(bool), typeof(ViewSelector), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ViewSelector)bindable).Update());

        /// <summary>
        /// With no row or column definitions, the Grid stacks both views in the same cell, so only
        /// their visibility tells them apart.
        /// </summary>
        private readonly Grid views = new Grid();
        private View trueView;
        private View falseView;

        public ViewSelector()
        {
            Content = views;
        }

        public bool Index
        {
            get => (bool)GetValue(IndexProperty);
            set => SetValue(IndexProperty, value);
        }

        public View TrueView
        {
            get => trueView;
            set { trueView = Replace(trueView, value); Update(); }
        }

        public View FalseView
        {
            get => falseView;
            set { falseView = Replace(falseView, value); Update(); }
        }

        /// <summary>
        /// The old view leaves the grid before the new one is added, so a replaced view does not
        /// stay in the tree; a null new view just empties the slot.
        /// </summary>
        private View Replace(View oldView, View newView)
        {
            if (oldView != null)
                views.Children.Remove(oldView);
            if (newView != null)
                views.Children.Add(newView);
            return newView;
        }

        private void Update()
        {
            // Update runs after every setter, so a newly assigned view at once gets the visibility
            // that matches Index.
            if (trueView != null)
                trueView.IsVisible = Index;
            if (falseView != null)
                falseView.IsVisible = !Index;
        }
    }
}
