/*
 * Keeps user settings in a JSON file under the local application data folder and applies the
 * stored language to the localization singleton. InitAsync loads the file when it exists;
 * otherwise the defaults stay, with Language "en". SetLanguage and SaveSettings overwrite the
 * whole file from the current Settings object.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prinetro.FlashLed2.Servicetool.UI.Helpers
{
    public class SettingsHandler
    {
        public Settings Settings { get; set; } = new Settings();

        public async Task InitAsync()
        {
            var jsonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\prinetro-servicetool-settings.json";
            if (File.Exists(jsonPath))
            {
                var content = await File.ReadAllTextAsync(jsonPath);
                Settings = JsonSerializer.Deserialize<Settings>(content);
                // The language is applied only when a file was read, so with no saved settings the
                // localization keeps its current language.
                CodingSeb.Localization.Loc.Instance.CurrentLanguage = Settings.Language;
            }
        }

        public void SaveSettings()
        {
            Save();
        }

        public void SetLanguage(string language)
        {
            // Lowercased so the stored value matches the form applied to the localization.
            CodingSeb.Localization.Loc.Instance.CurrentLanguage = language.ToLower();
            Settings.Language = language.ToLower();
            Save();
        }

        private void Save()
        {
            var jsonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\prinetro-servicetool-settings.json";
            var json = JsonSerializer.Serialize(Settings, new JsonSerializerOptions()
            {
                WriteIndented = true
            });
            File.WriteAllText(jsonPath, json);
        }
    }

    public class Settings
    {
        public string Company { get; set; }
        public string ContactPerson { get; set; }
        public string ContactEMail { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Language { get; set; } = "en";
    }
}
