using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Localization
{
    /// <summary>
    /// The app's text for the value as a key; a parameter gives the key's format, e.g. "Menu{0}".
    /// </summary>
    public class TranslateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var key = parameter is string format ? string.Format(CultureInfo.InvariantCulture, format, value) : value.ToString();
            return TranslateExtension.Translate(key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
