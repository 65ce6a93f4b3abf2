// Stand-in for Xamarin.CommunityToolkit.Converters.BaseConverter<TFrom, TTo>: a typed value
// converter that also serves as its own XAML markup extension.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// A null or wrong-typed value throws ArgumentException; ProvideValue returns this instance, so
    /// XAML uses it directly.
    /// </summary>
    public abstract class BaseConverter<TFrom, TTo> : IValueConverter, IMarkupExtension<IValueConverter>
    {
        public abstract TTo ConvertFrom(TFrom value);

        public abstract TFrom ConvertBackTo(TTo value);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TFrom from ? ConvertFrom(from) : throw new ArgumentException($"Value is not of type {typeof(TFrom).Name}", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TTo to ? ConvertBackTo(to) : throw new ArgumentException($"Value is not of type {typeof(TTo).Name}", nameof(value));

        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
