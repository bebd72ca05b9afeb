/*
 * Checks the files the service tool reads and writes: the embedded translations and the saved
 * language, the PDF return form that Print fills in, and the limits per device type. The tests
 * write into the current directory and read their results back from there.
 */
using System.ComponentModel;
using CodingSeb.Localization;
using CodingSeb.Localization.Loaders;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class DataFileTests : WorkingFolder
{
    [Fact]
    public async Task EmbeddedTranslationsLoadAndFollowTheChosenLanguageWhichIsSaved()
    {
        // As App.OnStartup does without a ./default.loc.json: the embedded file, written out, is loaded.
        var file = Path.Combine(Environment.CurrentDirectory, "default.loc.json");
        // GetManifestResourceStream returns null for a name that matches no embedded resource. The
        // ! only hides that null until CopyTo throws, so the name must match the resource exactly.
        using (var resource = typeof(SettingsHandler).Assembly.GetManifestResourceStream("Prinetro.FlashLed2.Servicetool.UI.Assets.default.loc.json")!)
        using (var dest = File.Create(file))
            resource.CopyTo(dest);
        // The loader has to be registered before AddFile, which hands the file to the first loader
        // that accepts it and fails when none does.
        LocalizationLoader.Instance.FileLanguageLoaders.Add(new JsonFileLoader());
        LocalizationLoader.Instance.AddFile(file);

        new SettingsHandler().SetLanguage("en");
        Assert.Equal("Refresh", Loc.Instance.Translate("MainWindow.Refresh"));

        // Passing "DE" and then expecting "de" checks that the language code ends up in lowercase.
        new SettingsHandler().SetLanguage("DE");
        Assert.Equal("de", Loc.Instance.CurrentLanguage);
        Assert.Equal("Aktualisieren", Loc.Instance.Translate("MainWindow.Refresh"));

        // A fresh handler only learns the language from what InitAsync reads back, so SetLanguage
        // must already have saved it.
        var next = new SettingsHandler();
        await next.InitAsync();
        Assert.Equal("de", next.Settings.Language);
    }

    [Fact]
    public async Task PrintFillsEveryValueIntoTheReturnForm()
    {
        // Every value is distinct, so a field filled from the wrong property shows up in the
        // comparison. Amount 2 is expected in the form as the text "2".
        var model = new PersonalDataViewModel(new Settings { Company = "ACME", ContactPerson = "Jane Doe", ContactEMail = "jane@acme.test", Street = "Main Street 1", City = "12345 Town" })
        {
            Amount = 2, ArticleNumber = "A-1", OrderNumber = "O-7", OrderDate = "W14 / 2023", Reason = "Battery", Information = "None"
        };

        // Print is expected to fail only when it tries to open the saved PDF. The test carries on
        // to check the file, which must already have been written.
        try
        {
            await PrintHelper.Print(model);
        }
        catch (Win32Exception)
        {
            // No program here opens the saved PDF.
        }

        // Single fails the test unless exactly one PDF is in the current directory.
        var saved = Directory.GetFiles(".", "*.pdf").Single();
        var fields = PdfReader.Open(saved, PdfDocumentOpenMode.Import).Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetArray("/Fields")!;
        // Only the top-level /Fields array is read, by /T name and /V value, without PdfSharp's
        // typed fields. Fields nested under /Kids are not compared.
        var values = Enumerable.Range(0, fields.Elements.Count).Select(fields.Elements.GetDictionary)
            .ToDictionary(f => f.Elements.GetString("/T"), f => f.Elements.GetString("/V"));
        Assert.Equal(new Dictionary<string, string>
        {
            ["untitled1"] = "ACME", ["untitled2"] = "Jane Doe", ["untitled3"] = "jane@acme.test", ["untitled4"] = "Main Street 1",
            ["untitled5"] = "12345 Town", ["untitled6"] = "A-1", ["untitled7"] = "2", ["untitled8"] = "O-7",
            ["untitled9"] = "W14 / 2023", ["untitled10"] = "Battery", ["Artikelnummer_5"] = "None"
        }, values);
    }

    [Fact]
    public async Task LimitsComeFromTheTypesFileElseFromTheShippedLimitsFile()
    {
        // special.limits.json sets only one key, so these asserts separate values from a type's
        // own file and from the shipped limits.json. LostBatteryCapacityPercentage gives Max 10
        // for Special but 20 for Standard and with no type. A key in neither file gives null.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "limits.json"), "limits.json");
        File.WriteAllText("special.limits.json", "[{ \"Key\": \"LostBatteryCapacityPercentage\", \"Max\": 10 }]");
        var limits = new LimitsHandler();
        await limits.InitAsync();

        Assert.Equal(20, limits.GetValue("LostBatteryCapacityPercentage", "Standard").Max);
        Assert.Equal(20, limits.GetValue("LostBatteryCapacityPercentage").Max);
        Assert.Equal(80, limits.GetValue("MaxUsableBatteryCapacityPercentage", "Standard").Min);
        Assert.Equal(10, limits.GetValue("LostBatteryCapacityPercentage", "Special").Max);
        Assert.Null(limits.GetValue("OperationHours", "Standard"));
    }
}
