/*
 * Lazily creates one T and returns that same instance from every ProvideValue call.
 */
using System;
using System.Windows.Markup;

namespace Prinetro.FlashLed2.Servicetool.UI.Converter
{
    public class MarkupExtensionBase<T> : MarkupExtension where T : class, new()
    {
        /// <summary>
        /// Static per closed generic type, so each converter class gets its own single instance.
        /// </summary>
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }
    }
}
