// Stand-in for the CodingSeb.Localization package (not served here): hands each translation file
// to the first file loader that takes it.
using System.Collections.Generic;
using System.Linq;

namespace CodingSeb.Localization.Loaders
{
    public interface ILocalizationFileLoader
    {
        bool CanLoadFile(string fileName);

        void LoadFile(string fileName, LocalizationLoader loader);
    }

    public class LocalizationLoader
    {
        public static LocalizationLoader Instance { get; } = new LocalizationLoader();

        public List<ILocalizationFileLoader> FileLanguageLoaders { get; } = new List<ILocalizationFileLoader>();

        public void AddFile(string fileName)
        {
            FileLanguageLoaders.First(l => l.CanLoadFile(fileName)).LoadFile(fileName, this);
        }

        public void AddTranslation(string textId, string languageId, string value)
        {
            var translations = Loc.Instance.TranslationsDictionary;
            if (!translations.TryGetValue(textId, out var texts))
                translations[textId] = texts = new Dictionary<string, string>();
            texts[languageId] = value;
        }
    }
}
