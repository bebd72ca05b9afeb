/*
 * Shows a dash for a null binding value and passes any other value through untouched, leaving its
 * formatting to the binding target. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Prinetro.FlashLed2.Servicetool.UI.Converter
{
    public class NullableDoubleToStringConverter : ConverterMarkupExtensionBase<NullableDoubleToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "-";

            return value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
