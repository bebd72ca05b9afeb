/*
 * Gives UpdateFirmware a minimal Intel HEX file, which must flash without error, and a plain text
 * file, whose failure must surface with a fixed message prefix.
 */
using Prinetro.FlashLed2.SerialCom;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class StmCmdTests
{
    [Fact]
    public void UpdateFirmwareFlashesAHexFileAndFailsOnAnyOtherFile()
    {
        var hex = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
        // Three records: an extended address, four data bytes and end of file.
        File.WriteAllLines(hex, new[] { ":020000040800F2", ":0400000001020304F2", ":00000001FF" });
        var text = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
        File.WriteAllText(text, "not a firmware");

        StmCmd.UpdateFirmware("USB1", hex);

        var e = Assert.Throws<Exception>(() => StmCmd.UpdateFirmware("USB1", text));
        Assert.StartsWith("Firmware update failed: Error", e.Message);
    }
}
