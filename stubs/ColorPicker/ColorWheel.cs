// Stand-in for ColorPicker.ColorWheel: the wheel's selected colour and its options as bindable
// properties; a new SelectedColor (picked, set or bound) raises SelectedColorChanged. Nothing draws it.
using System;
using ColorPicker.BaseClasses.ColorPickerEventArgs;
using Xamarin.Forms;

namespace ColorPicker
{
    /// <summary>
    /// The change callback runs only when the stored colour actually differs, so setting an equal
    /// colour raises no SelectedColorChanged; the event's sender is this wheel.
    /// </summary>
    public class ColorWheel : ContentView
    {
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorWheel),
            Color.Default, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ColorWheel)bindable).SelectedColorChanged?.Invoke(bindable, new ColorChangedEventArgs((Color)newValue)));

        public static readonly BindableProperty ShowAlphaSliderProperty = BindableProperty.Create("ShowAlphaSlider", typeof(bool), typeof(ColorWheel), false);

        public static readonly BindableProperty ShowLuminositySliderProperty = BindableProperty.Create("ShowLuminositySlider", typeof(bool), typeof(ColorWheel), false);

        public static readonly BindableProperty ShowLuminosityWheelProperty = BindableProperty.Create("ShowLuminosityWheel", typeof(bool), typeof(ColorWheel), true);

        public static readonly BindableProperty WheelBackgroundColorProperty = BindableProperty.Create("WheelBackgroundColor", typeof(Color), typeof(ColorWheel), Color.Transparent);

        public static readonly BindableProperty VerticalProperty = BindableProperty.Create("Vertical", typeof(bool), typeof(ColorWheel), false);

        public event EventHandler<ColorChangedEventArgs> SelectedColorChanged;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
    }
}

namespace ColorPicker.BaseClasses.ColorPickerEventArgs
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color newColor)
        {
            NewColor = newColor;
        }

        public Color NewColor { get; }
    }
}
