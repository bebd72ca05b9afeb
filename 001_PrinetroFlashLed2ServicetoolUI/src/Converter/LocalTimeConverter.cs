/*
 * Binding converter that shows a timestamp in local time; it converts one way only.
 */
using System;
using System.Globalization;

namespace Prinetro.FlashLed2.Servicetool.UI.Converter
{
    class LocalTimeConverter : System.Windows.Data.IValueConverter
    {
        public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateValue)
            {
                return dateValue.ToLocalTime();
            }
            else
            {
                // Input that is not a DateTime is parsed with the current culture before
                // conversion. A null value makes DateTime.Parse throw, and so does text that is
                // not a date.
                return DateTime.Parse(value?.ToString()).ToLocalTime();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
