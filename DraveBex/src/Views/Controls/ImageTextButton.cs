/*
 * Declares a ContentView whose whole state is five bindable properties. Each CLR property only
 * reads and writes its BindableProperty through GetValue and SetValue, so bindings, styles and the
 * ControlTemplate all see every change. The class draws nothing itself and never runs Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    // A tab button drawn by its ControlTemplate (image over text); the template binds to these properties
    // and shows SelectedImage while IsSelected.
    public class ImageTextButton : ContentView
    {
        /// <summary>
        /// Only IsSelected declares a default value, so Text, Image, SelectedImage and Command
        /// start as null until something sets them.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ImageTextButton));
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(ImageTextButton));
        public static readonly BindableProperty SelectedImageProperty = BindableProperty.Create(nameof(SelectedImage), typeof(ImageSource), typeof(ImageTextButton));
        /// <summary>
        /// The default is false, so a button starts unselected until a binding or a setter turns it
        /// on.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ImageTextButton), false);
        /// <summary>
        /// The command is only stored here; nothing in this class invokes it, so whatever binds to
        /// it decides when it runs.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageTextButton));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public ImageSource SelectedImage
        {
            get => (ImageSource)GetValue(SelectedImageProperty);
            set => SetValue(SelectedImageProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
