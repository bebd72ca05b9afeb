// Stand-in for the Spire.PDF package (not served here), handing on to PDFsharp: loads a PDF,
// gives its form's text fields, and saves it.
using System.IO;
using PdfSharp.Pdf.IO;
using Spire.Pdf.Widget;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private PdfSharp.Pdf.PdfDocument _document;
        private PdfSharp.Pdf.PdfDictionary _form;

        public PdfFormWidget Form { get; private set; }

        public void LoadFromFile(string fileName)
        {
            // Read into memory, so the file can be overwritten while the document is open.
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
            {
                _document = PdfReader.Open(stream, PdfDocumentOpenMode.Modify);
            }
            _form = _document.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            Form = new PdfFormWidget(_form);
        }

        public void SaveToFile(string fileName)
        {
            // The viewer draws the field values itself, so no appearance streams (and no fonts) are needed here.
            _form?.Elements.SetBoolean("/NeedAppearances", true);
            _document.Save(fileName);
        }
    }
}
