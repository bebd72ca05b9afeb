// Stand-in for the Spire.PDF package (not served here): the form of a PdfDocument with all its
// fields, those in groups included; text fields (/FT /Tx) are PdfTextBoxFieldWidget. The fields
// are read as plain PDF dictionaries: PDFsharp's typed fields need a font resolver.
using System.Collections.Generic;
using PdfSharp.Pdf;
using Spire.Pdf.Fields;

namespace Spire.Pdf.Widget
{
    public class PdfFormWidget
    {
        internal PdfFormWidget(PdfDictionary form)
        {
            Add(form?.Elements.GetArray("/Fields"));
        }

        public PdfFormFieldWidgetCollection FieldsWidget { get; } = new PdfFormFieldWidgetCollection();

        private void Add(PdfArray fields)
        {
            for (int i = 0; i < (fields?.Elements.Count ?? 0); i++)
            {
                if (fields.Elements.GetDictionary(i) is PdfDictionary field)
                {
                    FieldsWidget.List.Add(field.Elements.GetName("/FT") == "/Tx" ? new PdfTextBoxFieldWidget(field) : new PdfField(field));
                    Add(field.Elements.GetArray("/Kids"));
                }
            }
        }
    }

    public class PdfFormFieldWidgetCollection
    {
        public List<PdfField> List { get; } = new List<PdfField>();
    }

    public class PdfTextBoxFieldWidget : PdfField
    {
        internal PdfTextBoxFieldWidget(PdfDictionary field) : base(field)
        {
        }

        /// <summary>
        /// Written as the field's value (/V).
        /// </summary>
        public string Text
        {
            get => Dictionary.Elements.GetString("/V");
            set => Dictionary.Elements.SetString("/V", value);
        }
    }
}
