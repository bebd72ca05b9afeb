/*
 * Exposes the sender's contact details as read-through properties over a Settings object. Each
 * contact setter writes into that object and then saves at once through the SettingsHandler
 * resolved from Splat's Locator. The order fields below (amount, article, order number, date,
 * reason, information) are reactive but only kept in memory and never saved. The contact setters
 * raise no change notification of their own.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using CodingSeb.Localization;
using Splat;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels;

public class PersonalDataViewModel : ReactiveObject
{
    /// <summary>
    /// Edits go straight into this instance, and the view model keeps no copy of its own.
    /// </summary>
    private Settings _settings;

    public PersonalDataViewModel(Settings settings)
    {
        _settings = settings;
    }

    public string Company
    {
        get => _settings.Company;
        set
        {
            _settings.Company = value;
            // Splat's GetService returns null when no SettingsHandler is registered, which would
            // make this call throw. Registration must therefore happen before any contact field is
            // set.
            Locator.Current.GetService<SettingsHandler>().SaveSettings();
        }
    }

    public string ContactPerson
    {
        get => _settings.ContactPerson;
        set
        {
            _settings.ContactPerson = value;
            Locator.Current.GetService<SettingsHandler>().SaveSettings();
        }
    }

    public string ContactEMail
    {
        get => _settings.ContactEMail;
        set 
        {
            _settings.ContactEMail = value;
            Locator.Current.GetService<SettingsHandler>().SaveSettings();
        }
    }

    public string Street
    {
        get => _settings.Street;
        set 
        {
            _settings.Street = value;
            Locator.Current.GetService<SettingsHandler>().SaveSettings();
        }
    }

    public string City
    {
        get => _settings.City;
        set 
        {
            _settings.City = value;
            Locator.Current.GetService<SettingsHandler>().SaveSettings();
        }
    }

    /// <summary>
    /// From here on the values are in-memory only and are not written to settings.
    /// </summary>
    [Reactive]
    public int Amount { get; set; }

    [Reactive]
    public string ArticleNumber { get; set; }

    [Reactive]
    public string OrderNumber { get; set; }

    [Reactive]
    public string OrderDate { get; set; }

    [Reactive]
    public string Reason { get; set; }

    [Reactive]
    public string Information { get; set; }
}
