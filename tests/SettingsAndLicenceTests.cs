/*
 * Checks that personal data set through the view model reaches a fresh settings handler, and that
 * super-user rights need a licence file with a date still ahead and an unchanged checksum. Both
 * tests rely on WorkingFolder, so no earlier settings or licence file is present.
 */
using Newtonsoft.Json.Linq;
using Prinetro.FlashLed2.Servicetool.UI.Configuration;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using Splat;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class SettingsAndLicenceTests : WorkingFolder
{
    [Fact]
    public async Task PersonalDataIsSavedAndReadBackAtTheNextStart()
    {
        var settings = new SettingsHandler();
        await settings.InitAsync();
        Locator.CurrentMutable.RegisterConstant(settings, typeof(SettingsHandler));

        // The view model is created and dropped at once; the assertions below pass only if its
        // setters alone store the values where a second handler finds them on init.
        new PersonalDataViewModel(settings.Settings) { Company = "ACME", City = "12345 Town" };

        var next = new SettingsHandler();
        await next.InitAsync();
        Assert.Equal("ACME", next.Settings.Company);
        Assert.Equal("12345 Town", next.Settings.City);
    }

    [Fact]
    public void OnlyALicenceFileForAFutureDateWithItsOwnChecksumMakesASuperUser()
    {
        Assert.False(new UserRightsHandler().IsSuperUser);

        new UserRightsHandler().CreateUserRightsFile(DateTimeOffset.Now.Date.AddDays(30), "service.gsl");
        Assert.True(new UserRightsHandler().IsSuperUser);

        // Yesterday's date makes the file itself report invalid, not just the handler.
        UserRightFile.WriteUserRightFile("service.gsl", DateTimeOffset.Now.Date.AddDays(-1));
        Assert.False(UserRightFile.GetUserRightFile(File.ReadAllText("service.gsl"))!.IsValid);
        Assert.False(new UserRightsHandler().IsSuperUser);

        UserRightFile.WriteUserRightFile("service.gsl", DateTimeOffset.Now.Date.AddDays(30));
        var changed = JObject.Parse(File.ReadAllText("service.gsl"));
        // The date stays in the future here, so only the raised checksum can be what denies the
        // rights.
        changed["Checksum"] = (int)changed["Checksum"]! + 1;
        File.WriteAllText("service.gsl", changed.ToString());
        Assert.False(new UserRightsHandler().IsSuperUser);
    }
}
