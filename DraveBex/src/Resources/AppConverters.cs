using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DraveBex.Resources
{
    /// <summary>
    /// App resource "not": the inverse of a bool.
    /// </summary>
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    /// <summary>
    /// App resource "TranslateFormat": the parameter, formatted with the values, is the Lang key
    /// (e.g. "Make_{0:G}_Text" with the slide); its text is then formatted with the same values.
    /// </summary>
    public class TranslateFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0 || values[0] == null || values[0] == BindableProperty.UnsetValue)
                return null;
            // A value that isn't there yet (e.g. no second tool) formats as empty text.
            var args = values.Select(v => v == BindableProperty.UnsetValue ? null : v).ToArray();
            var key = string.Format(CultureInfo.InvariantCulture, (string)parameter, args);
            return string.Format(Translator.GetString(key), args);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// App resource "TranslateFormatValue": the text of the parameter key with the value, e.g.
    /// "Heating... 2 : 59". A text without a {0} gets the value after it.
    /// </summary>
    public class TranslateFormatValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = Translator.GetString((string)parameter);
            return text.Contains("{0") ? string.Format(text, value) : $"{text} {value}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
