// Stand-in for the CodingSeb.Localization.WPF package (not served here): {Tr TextId} gives the
// text of the id in the current language and follows each change of Loc.CurrentLanguage.
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;

namespace CodingSeb.Localization.WPF
{
    public class Tr : MarkupExtension
    {
        public Tr()
        {
        }

        public Tr(string textId)
        {
            TextId = textId;
        }

        [ConstructorArgument("textId")]
        public string TextId { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding(nameof(TranslatedText.Text)) { Source = new TranslatedText(TextId), Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        private class TranslatedText : INotifyPropertyChanged
        {
            private readonly string _textId;

            public TranslatedText(string textId)
            {
                _textId = textId;
                Loc.Instance.CurrentLanguageChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Text => Loc.Instance.Translate(_textId);
        }
    }
}
