/*
 * Turns a zero-based integer into display text: one converter gives a single character from fixed
 * code ranges or a one-based decimal string, another just adds one, and the page can fade its
 * image.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Intro
{
    public class NegativeCircledNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // https://en.wikipedia.org/wiki/Enclosed_Alphanumerics_(Unicode_block)
            if ((int)value >= 10 && (int)value <= 19)
                return new string((char)((ushort)0x24EA + (ushort)((int)value / 10) + (ushort)((int)value % 10)), 1);
            else if ((int)value >= 20)
                return ((int)value + 1).ToString(culture);
            else
                return new string((char)((ushort)0x2776 + (ushort)(int)value), 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both converters are one-way; a binding that writes back throws here.
            throw new InvalidOperationException();
        }
    }

    public class RealSlideNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashView : Xamarin.Forms.ContentPage
    {
        public SplashView()
        {
            InitializeComponent();
        }

        async void FadeLogo(float fromAlpha, float tooAlpha, uint millisecs)
        {
            // Set first so the fade starts at fromAlpha, not the current opacity.
            image.Opacity = fromAlpha;
            await image.FadeTo(tooAlpha, millisecs);
        }
    }
}
