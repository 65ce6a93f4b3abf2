using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Effects
{
    /// <summary>
    /// Taps, long presses and touches of the element it is added to. The platform effect
    /// "BRADETO.MultiGestureEffect" reports them through SendTapped, SendLongPressed and SendTouched;
    /// the events' sender is the element. A tap also runs the element's attached TappedCommand.
    /// </summary>
    public class MultiGestureEffect : RoutingEffect
    {
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.CreateAttached(
            "TappedCommand", typeof(ICommand), typeof(MultiGestureEffect), null);

        public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.CreateAttached(
            "TappedCommandParameter", typeof(object), typeof(MultiGestureEffect), null);

        public event EventHandler Tapped;
        public event EventHandler LongPressed;
        public event EventHandler<TouchedEventArgs> Touched;

        public MultiGestureEffect() : base("BRADETO.MultiGestureEffect")
        {
        }

        public static ICommand GetTappedCommand(BindableObject view) => (ICommand)view.GetValue(TappedCommandProperty);

        public static void SetTappedCommand(BindableObject view, ICommand value) => view.SetValue(TappedCommandProperty, value);

        public static object GetTappedCommandParameter(BindableObject view) => view.GetValue(TappedCommandParameterProperty);

        public static void SetTappedCommandParameter(BindableObject view, object value) => view.SetValue(TappedCommandParameterProperty, value);

        public void SendTapped(Element element)
        {
            Tapped?.Invoke(element, EventArgs.Empty);
            var command = GetTappedCommand(element);
            var parameter = GetTappedCommandParameter(element);
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }

        public void SendLongPressed(Element element)
        {
            LongPressed?.Invoke(element, EventArgs.Empty);
        }

        /// <returns>Whether a handler took the touch (the platform then stops passing it on).</returns>
        public bool SendTouched(Element element)
        {
            var args = new TouchedEventArgs();
            Touched?.Invoke(element, args);
            return args.Handled;
        }
    }

    public class TouchedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
