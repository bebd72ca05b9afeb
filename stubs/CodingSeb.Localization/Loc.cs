// Stand-in for the CodingSeb.Localization package (not served here): the translations by text id
// and language, and the current language.
using System;
using System.Collections.Generic;

namespace CodingSeb.Localization
{
    public class Loc
    {
        private string _currentLanguage = "en";

        public static Loc Instance { get; } = new Loc();

        /// <summary>
        /// Text id -> language -> text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TranslationsDictionary { get; } = new Dictionary<string, Dictionary<string, string>>();

        public event EventHandler CurrentLanguageChanged;

        public string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                if (_currentLanguage == value)
                    return;
                _currentLanguage = value;
                CurrentLanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The text of the id in the current language, else the default text, else the id in brackets.
        /// </summary>
        public string Translate(string textId, string defaultText = null)
        {
            if (TranslationsDictionary.TryGetValue(textId, out var texts) && texts.TryGetValue(CurrentLanguage, out var text))
                return text;
            return defaultText ?? $"[{textId}]";
        }
    }
}
