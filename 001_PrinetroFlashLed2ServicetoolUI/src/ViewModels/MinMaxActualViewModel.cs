/*
 * Holds one measured quantity: its overall min and max, the min and max of the last cycle, and the
 * current reading. Each value raises change notification and stays null until it is set.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels;

public class MinMaxActualViewModel : ReactiveObject
{
    [Reactive]
    public double? MinValue { get; set; }

    [Reactive]
    public double? MaxValue { get; set; }

    [Reactive]
    public double? LastCycleMinValue { get; set; }

    [Reactive]
    public double? LastCycleMaxValue { get; set; }

    [Reactive]
    public double? ActualValue { get; set; }

    public override string ToString()
    {
        // Only Min and Max go into the result, with no separator and nulls adding nothing: 1.5 and
        // 2 give "1.52".
        return (MinValue?.ToString() ?? string.Empty) + MaxValue?.ToString();
    }
}
