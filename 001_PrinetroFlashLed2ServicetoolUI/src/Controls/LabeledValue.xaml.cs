/*
 * Shows a header, a value and a unit, where a numeric value is stored divided by Factor. Any
 * string assigned to ValueToDisplay passes a coerce callback that, when the string parses as a
 * number in the current culture, replaces it with value / Factor. Text that is not a number, such
 * as "-", passes through unchanged. When Factor changes, the shown value is multiplied back by the
 * old factor and assigned again, so the coerce step rescales it by the new factor.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Controls
{
    /// <summary>
    /// Interaction logic for LabeledValue.xaml
    /// </summary>
    public partial class LabeledValue : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(LabeledValue), new PropertyMetadata(default(string)));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Coerce step for ValueToDisplay: with Factor 1000, an assigned "2500" is stored as "2.5".
        /// Parsing and formatting both use the current culture, so the stored text can be parsed
        /// again when Factor changes. A Factor of 0 gives an infinity or NaN text.
        /// </summary>
        private static object? CoerceValueToDisplayCallback(DependencyObject d, object basevalue)
        {
            if (d is LabeledValue l && basevalue != null && double.TryParse(basevalue.ToString(), out var value))
            {
                return (value / l.Factor).ToString(System.Globalization.CultureInfo.CurrentCulture);
            }

            return basevalue;
        }

        public static readonly DependencyProperty ValueToDisplayProperty = DependencyProperty.Register("ValueToDisplay", typeof(string), typeof(LabeledValue), new PropertyMetadata(default(string), null, CoerceValueToDisplayCallback));
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(LabeledValue), new PropertyMetadata(default(string)));

        private static void ValueToDisplayChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LabeledValue l && double.TryParse(e.NewValue.ToString(), out var value))
            {
                l.ValueToDisplay = (value / l.Factor).ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string ValueToDisplay
        {
            get { return (string)GetValue(ValueToDisplayProperty); }
            set { SetValue(ValueToDisplayProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Defaults to 1.0, which leaves numeric values unchanged.
        /// </summary>
        public static readonly DependencyProperty FactorProperty = DependencyProperty.Register("Factor", typeof(double), typeof(LabeledValue), new PropertyMetadata(1.0, FactorChangedCallback));

        private static void FactorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LabeledValue l)
            {
                if (e.OldValue is double dOld)
                {
                    if (e.NewValue is double dNew)
                    {
                        // Example: a shown "2.5" with old factor 1000 becomes 2500, and the coerce
                        // step turns that into "25" for a new factor of 100. Text that does not
                        // parse is left as it is.
                        if (double.TryParse(l.ValueToDisplay, out var dDisplay))
                        {
                            // The value set is coerced by the new factor, so it is the unscaled value.
                            var newValue = dDisplay * dOld;

                            l.ValueToDisplay = newValue.ToString(System.Globalization.CultureInfo.CurrentCulture);
                        }
                    }
                }
            }
        }

        public double Factor
        {
            get { return (double)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        public LabeledValue()
        {
            InitializeComponent();
        }
    }
}
