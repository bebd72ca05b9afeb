/*
 * Turns a min/max range, a last-cycle range and an actual value into pixel positions across the
 * control's width. The range bounds, the last-cycle bounds, the actual value, the colour and the
 * HasActualValue flag each have a change callback that leads into RefreshValues. The size-changed
 * handler leads there too, so the computed StartLastCycle, LastCycleWidth and StartActualValue
 * follow the latest inputs and width. The computed values are plain dependency properties, so they
 * can be bound to.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Prinetro.FlashLed2.Servicetool.UI.Controls
{
    /// <summary>
    /// Interaction logic for MinMaxActualBar.xaml
    /// </summary>
    public partial class MinMaxActualBar : UserControl
    {
        public static readonly DependencyProperty InnerColorProperty = DependencyProperty.Register("InnerColor", typeof(SolidColorBrush), typeof(MinMaxActualBar), new PropertyMetadata(Brushes.DarkGray, RefreshValuesStatic));
        public SolidColorBrush InnerColor
        {
            get { return (SolidColorBrush)GetValue(InnerColorProperty); }
            set { SetValue(InnerColorProperty, value); }
        }


        public static readonly DependencyProperty HasActualValueProperty = DependencyProperty.Register("HasActualValue", typeof(bool), typeof(MinMaxActualBar), new PropertyMetadata(true, RefreshValuesStatic));

        public bool HasActualValue
        {
            get { return (bool)GetValue(HasActualValueProperty); }
            set { SetValue(HasActualValueProperty, value); }
        }


        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }


        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }


        public static readonly DependencyProperty LastCycleMaxValueProperty = DependencyProperty.Register("LastCycleMaxValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double LastCycleMaxValue
        {
            get { return (double)GetValue(LastCycleMaxValueProperty); }
            set { SetValue(LastCycleMaxValueProperty, value); }
        }


        public static readonly DependencyProperty LastCycleMinValueProperty = DependencyProperty.Register("LastCycleMinValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double LastCycleMinValue
        {
            get { return (double)GetValue(LastCycleMinValueProperty); }
            set { SetValue(LastCycleMinValueProperty, value); }
        }


        public static readonly DependencyProperty ActualValueProperty = DependencyProperty.Register("ActualValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double ActualValue
        {
            get { return (double)GetValue(ActualValueProperty); }
            set { SetValue(ActualValueProperty, value); }
        }


        public static readonly DependencyProperty StartLastCycleProperty = DependencyProperty.Register("StartLastCycle", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0, RefreshValuesStatic));

        public double StartLastCycle
        {
            get { return (double)GetValue(StartLastCycleProperty); }
            set { SetValue(StartLastCycleProperty, value); }
        }


        /// <summary>
        /// Output of RefreshValues: the pixel width of the last-cycle span. It is registered
        /// without a change callback, so writing it does not start another refresh.
        /// </summary>
        public static readonly DependencyProperty LastCycleWidthProperty = DependencyProperty.Register("LastCycleWidth", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0));

        public double LastCycleWidth
        {
            get { return (double)GetValue(LastCycleWidthProperty); }
            set { SetValue(LastCycleWidthProperty, value); }
        }


        /// <summary>
        /// Output of RefreshValues: the pixel offset of the actual value from the left edge. Like
        /// LastCycleWidth, it has no change callback.
        /// </summary>
        public static readonly DependencyProperty StartActualValueProperty = DependencyProperty.Register("StartActualValue", typeof(double), typeof(MinMaxActualBar), new PropertyMetadata(0.0));

        public double StartActualValue
        {
            get { return (double)GetValue(StartActualValueProperty); }
            set { SetValue(StartActualValueProperty, value); }
        }

        public MinMaxActualBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A resize changes ActualWidth, so the pixel positions are recomputed. RefreshValues
        /// ignores its arguments, hence the null and default values passed here.
        /// </summary>
        private void MinMaxActualBar_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshValues(null!, default);
        }

        /// <summary>
        /// Static callback shared by the input properties' metadata; it forwards the change to the
        /// instance that raised it.
        /// </summary>
        private static void RefreshValuesStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MinMaxActualBar bar)
                bar.RefreshValues(d, e);
        }

        /// <summary>
        /// Maps a value v to (v - MinValue) * ActualWidth / (MaxValue - MinValue) pixels. Example:
        /// width 200, MinValue 0 and MaxValue 100 give factor 2, so a last cycle of 20..50 starts
        /// at 40 and is 60 wide, and ActualValue 75 sits at 150. Values outside the range give
        /// negative offsets or offsets past the width. Equal MinValue and MaxValue give an infinite
        /// or NaN factor.
        /// </summary>
        private void RefreshValues(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var factor = ActualWidth / (MaxValue - MinValue);

            StartLastCycle = (LastCycleMinValue - MinValue) * factor;
            LastCycleWidth = (LastCycleMaxValue - LastCycleMinValue) * factor;
            StartActualValue = (ActualValue - MinValue) * factor;
        }
    }
}
