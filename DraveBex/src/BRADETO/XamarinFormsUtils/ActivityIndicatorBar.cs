/*
 * Shows a centred spinner that spins, and takes layout room, only while IsRunning is true;
 * otherwise the bar is hidden.
 */
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// A busy indicator that takes room only while IsRunning is true.
    /// </summary>
    public class ActivityIndicatorBar : ContentView
    {
        /// <summary>
        /// Every change of IsRunning, from code or a binding, goes through Update, which keeps the
        /// spinner and the bar's visibility in step.
        /// </summary>
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(
            nameof(IsRunning), typeof(bool), typeof(ActivityIndicatorBar), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ActivityIndicatorBar)bindable).Update());

        private readonly ActivityIndicator indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };

        public ActivityIndicatorBar()
        {
            Content = indicator;
            // The property callback does not fire for the default false, so without this call the
            // bar would start out visible.
            Update();
        }

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        private void Update()
        {
            indicator.IsRunning = IsRunning;
            IsVisible = IsRunning;
        }
    }
}
