/*
 * Tests view models built on a FlashledInfo made without its constructors. It covers
 * DfuViewModel's notifications for its firmware-file flags, and how DeviceViewModel derives its
 * status from charge cycles and usable battery capacity.
 */
using System.Runtime.CompilerServices;
using Prinetro.FlashLed2.SerialCom;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class ViewModelTests
{
    // FlashledInfo's constructors read WMI, so the tests make one without them.
    private static FlashledInfo Device(string serialNumber)
    {
        // Every field keeps its default; only DeviceId is set, ending in the given serial number.
        var info = (FlashledInfo)RuntimeHelpers.GetUninitializedObject(typeof(FlashledInfo));
        info.DeviceId = "USB\\VID_0483&PID_DF11\\" + serialNumber;
        return info;
    }

    [Fact]
    public void DfuViewModelRaisesBothFirmwareFileFlagsWhenTheErrorFlagChanges()
    {
        var dfu = new DfuViewModel(Device("DFU1"));
        var changed = new List<string?>();
        dfu.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        // Only the error flag is set, yet both firmware-file flags must be reported as changed.
        dfu.HasError = true;

        Assert.Contains(nameof(DfuViewModel.HasFirmwareFile), changed);
        Assert.Contains(nameof(DfuViewModel.HasNoFirmwareFile), changed);
        Assert.True(dfu.HasNoFirmwareFile);
    }

    /// <summary>
    /// At 120 cycles, 80% usable capacity is Good but 75% is Broken; at 300 cycles the same 75% is
    /// Old, and at 2 cycles even 50% is Good.
    /// </summary>
    [Theory]
    [InlineData(2, 50, DeviceStatus.Good)]
    [InlineData(120, 80, DeviceStatus.Good)]
    [InlineData(120, 75, DeviceStatus.Broken)]
    [InlineData(300, 75, DeviceStatus.Old)]
    public void DeviceStatusFollowsChargeCyclesAndLostCapacity(double cycles, double usableCapacity, DeviceStatus status)
    {
        var device = new DeviceViewModel(Device("SN1")) { BatteryLoadingCycles = cycles, MaxUsableBatteryCapacityPercentage = usableCapacity };

        Assert.Equal(status, device.Status);
    }
}
