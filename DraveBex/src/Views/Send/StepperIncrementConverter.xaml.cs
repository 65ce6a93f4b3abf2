/*
 * Picks a step size from a bound float: tenths below one, whole steps from one up; conversion
 * works one way only.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class StepperIncrementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value must be a boxed float. For example, 0.5 gives 0.1 as a double, while 1 or 3.2
            // gives 1 as an int.
            return (float)value < 1f ? 0.1 : (object)1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
