// Stand-in for the Spire.PDF package (not served here): the form of a PdfDocument with all its
// fields, those in groups included; text fields are PdfTextBoxFieldWidget.
using System.Collections.Generic;
using PdfSharp.Pdf.AcroForms;
using Spire.Pdf.Fields;

namespace Spire.Pdf.Widget
{
    public class PdfFormWidget
    {
        internal PdfFormWidget(PdfAcroForm form)
        {
            if (form != null)
                Add(form.Fields);
        }

        public PdfFormFieldWidgetCollection FieldsWidget { get; } = new PdfFormFieldWidgetCollection();

        private void Add(PdfAcroField.PdfAcroFieldCollection fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                FieldsWidget.List.Add(field is PdfTextField ? new PdfTextBoxFieldWidget(field) : new PdfField(field));
                if (field.HasKids)
                    Add(field.Fields);
            }
        }
    }

    public class PdfFormFieldWidgetCollection
    {
        public List<PdfField> List { get; } = new List<PdfField>();
    }

    public class PdfTextBoxFieldWidget : PdfField
    {
        internal PdfTextBoxFieldWidget(PdfAcroField field) : base(field)
        {
        }

        /// <summary>
        /// Written as the field's value (/V).
        /// </summary>
        public string Text
        {
            get => AcroField.Elements.GetString("/V");
            set => AcroField.Elements.SetString("/V", value);
        }
    }
}
