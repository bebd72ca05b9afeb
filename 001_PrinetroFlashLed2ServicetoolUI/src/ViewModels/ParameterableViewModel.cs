/*
 * Serves as the base view model for a device's parameter readout, covering battery state and
 * cycles, currents, operating hours, voltage and temperature ranges, load-time protection values
 * and battery history. The constructor creates the three MinMaxActualViewModel instances and the
 * history list, so bindings start with empty objects rather than null. It then uses WhenAnyValue
 * with ToProperty so that a change of each source property is also reported under the name of its
 * computed property. ToString joins many of the fields into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels;

public abstract class ParameterableViewModel : SelectableViewModel
{
    [Reactive]
    public DateTime DateTime { get; set; }

    [Reactive]
    public string ProductionOrderNumber { get; set; }

    [Reactive]
    public string FirmwareVersion { get; set; }

    [Reactive]
    public double CurrentBatteryPercentage { get; set; }

    [Reactive]
    public double MaxUsableBatteryCapacityPercentage { get; set; }

    /// <summary>
    /// Derived on every read, for example 92.5 usable gives 7.5 lost.
    /// </summary>
    public double LostBatteryCapacityPercentage => 100.0 - MaxUsableBatteryCapacityPercentage;

    [Reactive]
    public double LastCycleBatteryLoadingCycles { get; set; }

    [Reactive]
    public double BatteryLoadingCycles { get; set; }

    /// <summary>
    /// Requires at least 3 cycles, so 2.9 counts as not enough.
    /// </summary>
    public bool HasEnoughBatteryLoadingCycles => BatteryLoadingCycles >= 3;

    public bool HasNotEnoughBatteryLoadingCycles => !HasEnoughBatteryLoadingCycles;

    [Reactive]
    public double LastCycleUnloadingCurrent { get; set; }

    [Reactive]
    public double UnloadingCurrent { get; set; }

    [Reactive]
    public double OperationHours { get; set; }

    [Reactive]
    public double BatteryOperationHours { get; set; }

    [Reactive]
    public MinMaxActualViewModel MinMaxActualBatteryVoltageValues { get; set; }

    [Reactive]
    public string ProductionDate { get; set; }

    [Reactive]
    public string PCBSerialNumber { get; set; }

    [Reactive]
    public MinMaxActualViewModel MinMaxActualBatteryTemperatureValues { get; set; }

    [Reactive]
    public MinMaxActualViewModel MinMaxLoadingTemperatureValues { get; set; }

    [Reactive]
    public double? LoadTimeProtectionPlus { get; set; }

    [Reactive]
    public double? LoadTimeProtectionMinus { get; set; }

    [Reactive]
    public double? LoadTimeProtectionBPlus { get; set; }

    [Reactive]
    public double? LoadTimeProtectionBMinus { get; set; }

    [Reactive]
    public List<double?> BatteryHistory { get; set; }

    /// <summary>
    /// Null entries are skipped and the rest are joined with " - ", so [12, null, 15] gives "12 -
    /// 15". Setting BatteryHistory to null makes this throw.
    /// </summary>
    public string BatteryHistoryText => string.Join(" - ", BatteryHistory.Where(x => x.HasValue));

    [Reactive]
    public double MaxLedTemp { get; set; }

    /// <summary>
    /// This property has no [Reactive] attribute, so changes to it raise no notification.
    /// </summary>
    public string Checksum { get; set; }

    public override string SerialNumber { get; set; }


    public ParameterableViewModel()
    {
        // The timestamp is taken in UTC when the instance is created.
        DateTime = DateTime.UtcNow;

        MinMaxActualBatteryVoltageValues = new();
        MinMaxActualBatteryTemperatureValues = new();
        MinMaxLoadingTemperatureValues = new();
        BatteryHistory = new();

        this.WhenAnyValue(x => x.MaxUsableBatteryCapacityPercentage)
            .ToProperty(this, nameof(LostBatteryCapacityPercentage));

        this.WhenAnyValue(x => x.BatteryLoadingCycles)
            .ToProperty(this, nameof(HasEnoughBatteryLoadingCycles));

        this.WhenAnyValue(x => x.BatteryLoadingCycles)
            .ToProperty(this, nameof(HasNotEnoughBatteryLoadingCycles));

        // Only a new list assigned to BatteryHistory triggers this; adding items to the existing
        // list does not refresh BatteryHistoryText.
        this.WhenAnyValue(x => x.BatteryHistory)
            .ToProperty(this, nameof(BatteryHistoryText));
    }

    /// <summary>
    /// The values are concatenated with no separators and formatted by the current culture, and
    /// nested ranges use MinMaxActualViewModel.ToString. Of the four load-time protection values,
    /// only LoadTimeProtectionPlus is included.
    /// </summary>
    public override string ToString()
    {
        return
            SubType +
            DateTime +
            ProductionOrderNumber +
            FirmwareVersion +
            CurrentBatteryPercentage +
            MaxUsableBatteryCapacityPercentage +
            LastCycleBatteryLoadingCycles +
            BatteryLoadingCycles +
            LastCycleUnloadingCurrent +
            UnloadingCurrent +
            OperationHours +
            BatteryOperationHours +
            ProductionDate +
            PCBSerialNumber +
            MaxLedTemp +
            MinMaxActualBatteryVoltageValues +
            MinMaxActualBatteryTemperatureValues +
            MinMaxLoadingTemperatureValues +
            LoadTimeProtectionPlus;
    }
}
