/*
 * Adds the numeric converter parameter to a numeric bound value; it converts one way only.
 */
using System;
using System.Globalization;

namespace Prinetro.FlashLed2.Servicetool.UI.Converter
{
    public class PlusConverter : ConverterMarkupExtensionBase<PlusConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both value and parameter must parse as doubles in the current culture. For example,
            // 10 with parameter "5" gives the double 15. Otherwise the original value is returned
            // unchanged.
            if (value != null && double.TryParse(value.ToString(), out var d) && parameter != null && double.TryParse(parameter.ToString(), out var dOffset))
            {
                return d + dOffset;//d plus offset
            }

            return value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
