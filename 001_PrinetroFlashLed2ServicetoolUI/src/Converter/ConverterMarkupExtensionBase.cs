/*
 * Base for value converters that can also be used directly as XAML markup extensions. ProvideValue
 * returns a shared T instance, and subclasses supply Convert and ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Prinetro.FlashLed2.Servicetool.UI.Converter
{
    public abstract class ConverterMarkupExtensionBase<T> : MarkupExtensionBase<T>, IValueConverter where T : class, new()
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
