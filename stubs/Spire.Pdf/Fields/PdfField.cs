// Stand-in for the Spire.PDF package (not served here): a form field of a PdfDocument.
using PdfSharp.Pdf.AcroForms;

namespace Spire.Pdf.Fields
{
    public class PdfField
    {
        internal PdfField(PdfAcroField field)
        {
            AcroField = field;
        }

        internal PdfAcroField AcroField { get; }

        public string Name => AcroField.Name;
    }
}
