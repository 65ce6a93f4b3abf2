// Stand-in for Xamarin.CommunityToolkit.Converters.IsNullOrEmptyConverter and
// IsNotNullOrEmptyConverter: true when the value is (is not) null or a blank string.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// The toolkit's converter derives from ValueConverterExtension, so it can be used inline in
    /// XAML. This stub is only an IValueConverter.
    /// </summary>
    public class IsNullOrEmptyConverter : IValueConverter
    {
        internal static bool IsNullOrEmpty(object value) => value == null || (value is string text && string.IsNullOrWhiteSpace(text));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsNullOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !IsNullOrEmptyConverter.IsNullOrEmpty(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
