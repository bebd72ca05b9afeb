// Stand-in for the Spire.PDF package (not served here): a form field of a PdfDocument, kept as its
// PDF dictionary.
using PdfSharp.Pdf;

namespace Spire.Pdf.Fields
{
    public class PdfField
    {
        internal PdfField(PdfDictionary field)
        {
            Dictionary = field;
        }

        internal PdfDictionary Dictionary { get; }

        public string Name => Dictionary.Elements.GetString("/T");
    }
}
