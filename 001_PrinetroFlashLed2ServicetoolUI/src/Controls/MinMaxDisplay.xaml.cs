/*
 * Shows a numeric value and flags it when it falls outside its limits. The bounds can be set
 * directly through MinValue and MaxValue. They can also come from the LimitsHandler resolved
 * through Splat's locator, looked up by MinMaxValueKey together with SubType. A change to either
 * lookup input reads both bounds again. Changes to the value, the bounds, the key or the subtype
 * all end in CheckMinMaxValue, which sets WarningVisible and a TooltipText describing the bounds.
 */
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Splat;
using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Controls
{
    /// <summary>
    /// Interaction logic for MinMaxDisplay.xaml
    /// </summary>
    public partial class MinMaxDisplay : UserControl
    {
        /// <summary>
        /// Defaults to 0.0, and every change runs the range check again.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(MinMaxDisplay), new PropertyMetadata(0.0, ValueChangedCallback));

        public static readonly DependencyProperty WarningVisibleProperty = DependencyProperty.Register(
            "WarningVisible", typeof(bool), typeof(MinMaxDisplay), new PropertyMetadata(false));

        /// <summary>
        /// Null means this side has no bound.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(double?), typeof(MinMaxDisplay), new PropertyMetadata(null, MinValueChangedCallback));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(double?), typeof(MinMaxDisplay), new PropertyMetadata(null, MaxValueChangedCallback));

        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register(
            "FontWeight", typeof(FontWeight), typeof(MinMaxDisplay), new PropertyMetadata(default(FontWeight), FontWeightChangedCallback));

        public static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register(
            "TooltipText", typeof(string), typeof(MinMaxDisplay), new PropertyMetadata(null));

        public static readonly DependencyProperty MinMaxValueKeyProperty = DependencyProperty.Register(
            "MinMaxValueKey", typeof(string), typeof(MinMaxDisplay), new PropertyMetadata(null, MinMaxValueKeyChangedCallback));

        public static readonly DependencyProperty SubTypeProperty = DependencyProperty.Register(
            "SubType", typeof(string), typeof(MinMaxDisplay), new PropertyMetadata(null, SubTypeChangedCallback));

        /// <summary>
        /// Gives the bounds for a key and subtype; it is resolved once per control in the
        /// constructor.
        /// </summary>
        private readonly LimitsHandler _limits;

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md)
            {
                md.CheckMinMaxValue();
            }
        }

        private static void MinValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md)
            {
                md.CheckMinMaxValue();
            }
        }

        private static void MaxValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md)
            {
                md.CheckMinMaxValue();
            }
        }

        private static void FontWeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md
                && e.NewValue is FontWeight fontWeight)
            {
                md.ValueText.FontWeight = fontWeight;
            }
        }

        private static void MinMaxValueKeyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md
                && e.NewValue is string minMaxKey)
            {
                // Setting MinValue and MaxValue already runs a check through their own callbacks,
                // but WPF skips those callbacks when the new value equals the old one. The
                // explicit call still updates the tooltip in that case, because with no bounds the
                // tooltip shows the key that just changed.
                md.MinValue = md._limits.GetValue(minMaxKey, md.SubType)?.Min;
                md.MaxValue = md._limits.GetValue(minMaxKey, md.SubType)?.Max;
                md.CheckMinMaxValue();
            }
        }

        public string SubType
        {
            get => (string)GetValue(SubTypeProperty);
            set => SetValue(SubTypeProperty, value);
        }

        private static void SubTypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxDisplay md)
            {
                // A null lookup result clears both bounds, so the check then runs with no limits.
                md.MinValue = md._limits.GetValue(md.MinMaxValueKey, (string)e.NewValue)?.Min;
                md.MaxValue = md._limits.GetValue(md.MinMaxValueKey, (string)e.NewValue)?.Max;
                md.CheckMinMaxValue();
            }
        }

        public string MinMaxValueKey
        {
            get => (string)GetValue(MinMaxValueKeyProperty);
            set => SetValue(MinMaxValueKeyProperty, value);
        }

        /// <summary>
        /// This wrapper reads and writes ValueText directly and bypasses FontWeightProperty.
        /// Bindings and styles that target the dependency property reach ValueText through
        /// FontWeightChangedCallback instead.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return ValueText.FontWeight; }
            set { ValueText.FontWeight = value; }
        }

        public double? MaxValue
        {
            get => (double?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public double? MinValue
        {
            get => (double?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool WarningVisible
        {
            get => (bool)GetValue(WarningVisibleProperty);
            set => SetValue(WarningVisibleProperty, value);
        }

        public string TooltipText
        {
            get => (string)GetValue(TooltipTextProperty);
            set => SetValue(TooltipTextProperty, value);
        }

        public MinMaxDisplay()
        {
            InitializeComponent();
            // LimitsHandler must be registered with the locator before any MinMaxDisplay is
            // created. Otherwise _limits is null, and setting MinMaxValueKey or SubType throws.
            _limits = Locator.Current.GetService<LimitsHandler>()!;
        }

        /// <summary>
        /// Bounds are inclusive. With Min 2 and Max 5, a Value of 5 shows no warning, a Value of 6
        /// shows one, and the tooltip reads "between 2 and 5". With only Min 2, a Value of 1.5
        /// warns. With no bounds, the warning is cleared and the tooltip falls back to the key.
        /// </summary>
        private void CheckMinMaxValue()
        {
            if (MinValue != null && MaxValue != null)
            {
                if (Value > MaxValue || Value < MinValue)
                {
                    WarningVisible = true;
                }
                else
                {
                    WarningVisible = false;
                }

                TooltipText = $"The value has to be between {MinValue} and {MaxValue}.";
            }
            else if (MinValue != null)
            {
                WarningVisible = Value < MinValue;
                TooltipText = $"The value has to be larger or equal than {MinValue}.";
            }
            else if (MaxValue != null)
            {
                WarningVisible = Value > MaxValue;
                TooltipText = $"The value has to be smaller or equal {MaxValue}.";
            }
            else
            {
                WarningVisible = false;
                TooltipText = MinMaxValueKey;
            }
        }
    }
}
