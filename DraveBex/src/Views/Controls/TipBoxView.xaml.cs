/*
 * A dismissible tip box that exposes a bindable message and a bindable closed flag; pressing its
 * image button sets the flag true so bindings can react.
 */
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    public partial class TipBoxView : ContentView
    {
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(
                "Message",
                typeof(string),
                typeof(TipBoxView),
                null);

        /// <summary>
        /// Defaults to false; the binding mode is one-way by default, so setting it inside the
        /// control reaches a source only through a TwoWay binding.
        /// </summary>
        public static readonly BindableProperty ClosedProperty =
            BindableProperty.Create(
                "Closed",
                typeof(bool),
                typeof(TipBoxView),
                false);

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool Closed
        {
            get => (bool)GetValue(ClosedProperty);
            set => SetValue(ClosedProperty, value);
        }

        public TipBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only sets Closed to true; reopening requires outside code to reset it to false.
        /// </summary>
        void ImageButton_Pressed(System.Object sender, System.EventArgs e)
        {
            Closed = true;
        }
    }
}
