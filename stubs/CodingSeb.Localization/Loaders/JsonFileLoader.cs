// Stand-in for the CodingSeb.Localization.JsonFileLoader package (not served here): reads a
// *.loc.json file of the form { "TextId": { "en": "text", "de": "Text" } }.
using System;
using System.IO;
using System.Text.Json;

namespace CodingSeb.Localization.Loaders
{
    public class JsonFileLoader : ILocalizationFileLoader
    {
        public bool CanLoadFile(string fileName)
        {
            return fileName.EndsWith(".loc.json", StringComparison.OrdinalIgnoreCase);
        }

        public void LoadFile(string fileName, LocalizationLoader loader)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(fileName));
            foreach (var textId in document.RootElement.EnumerateObject())
            {
                foreach (var language in textId.Value.EnumerateObject())
                {
                    loader.AddTranslation(textId.Name, language.Name, language.Value.GetString());
                }
            }
        }
    }
}
