/*
 * Writes a snapshot to a .gfl file and reads it back, checking its values and checksum. It then
 * alters the decrypted JSON and re-encrypts it, and expects the changed value to load with the
 * checksum marked invalid.
 */
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class PersistenceHandlerTests
{
    [Fact]
    public void ToGlfThenFromGlfGivesTheValuesWithAValidChecksumUnlessTheFileWasChanged()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gfl");
        var device = new SnapshotViewModel { SerialNumber = "SN42", SubType = "Standard", FirmwareVersion = "V1B5", BatteryLoadingCycles = 120, MaxUsableBatteryCapacityPercentage = 75 };
        device.MinMaxActualBatteryVoltageValues.MinValue = 3.1;

        PersistenceHandler.ToGlf(device, file);
        var snapshot = PersistenceHandler.FromGlf(file);

        Assert.True(snapshot.HasValidChecksum);
        Assert.Equal(Path.GetFileName(file), snapshot.File);
        Assert.Equal("SN42", snapshot.SerialNumber);
        Assert.Equal("V1B5", snapshot.FirmwareVersion);
        Assert.Equal(120, snapshot.BatteryLoadingCycles);
        // The 25 follows from the usable capacity of 75 set above, as 100 minus 75.
        Assert.Equal(25, snapshot.LostBatteryCapacityPercentage);
        Assert.Equal(3.1, snapshot.MinMaxActualBatteryVoltageValues.MinValue);

        var json = AesCryptoService.Decrypt(File.ReadAllText(file));
        // The replacement depends on the exact JSON text, with a space after the colon. If that
        // text is not found, nothing changes and the asserts below fail.
        File.WriteAllText(file, AesCryptoService.Encrypt(json.Replace("\"BatteryLoadingCycles\": 120", "\"BatteryLoadingCycles\": 12")));
        var changed = PersistenceHandler.FromGlf(file);

        Assert.Equal(12, changed.BatteryLoadingCycles);
        Assert.False(changed.HasValidChecksum);
    }
}
