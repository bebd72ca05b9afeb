/*
 * Fills a return form PDF with the user's contact and order details and opens the result. The
 * template is copied from an embedded resource to a temp file and loaded with Spire.Pdf. Each text
 * box field is matched by name to a model property, and the filled document is saved under a new
 * name and handed to the shell. Though declared async, Print does all its work synchronously
 * before its task completes.
 */
using Prinetro.FlashLed2.Servicetool.UI.Update;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using Spire.Pdf;
using Spire.Pdf.Fields;
using Spire.Pdf.Widget;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Prinetro.FlashLed2.Servicetool.UI.Helpers
{
    public static class PrintHelper
    {
        public static async Task Print(PersonalDataViewModel model)
        {
            var doc = new PdfDocument();

            // The same temp path is overwritten on each call.
            var tmp = Path.Combine(Path.GetTempPath(), "retour2.pdf");
            using (var resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Prinetro.FlashLed2.Servicetool.UI.Assets.retour2.pdf"))
            {
                using (var outputStream = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(outputStream);
                }
            }

            doc.LoadFromFile(tmp);

            var form = doc.Form as PdfFormWidget;

            // Only text box fields are filled; other field types are left as they are in the
            // template.
            for (int i = 0; i < form.FieldsWidget.List.Count; i++)
            {

                PdfField? field = form.FieldsWidget.List[i] as PdfField;
                if (field is PdfTextBoxFieldWidget textBox)
                {
                    // Several names map to one property, so differently named fields in the
                    // template receive the same value. Null strings become empty text, and fields
                    // whose names are not listed here keep their template content.
                    switch (textBox.Name)
                    {
                        case "untitled5":
                        case "PLZ":
                        case "PLZ Ort":
                            textBox.Text = model.City ?? string.Empty;
                            break;

                        case "untitled1":
                        case "Firmenname":
                        case "Firmenname, Straße":
                            textBox.Text = model.Company ?? string.Empty;
                            break;

                        case "untitled4":
                        case "Straße Nr":
                        case "Firmenname, Straße 2":
                            textBox.Text = model.Street ?? string.Empty;
                            break;

                        case "untitled2":
                        case "Ansprechpartner":
                            textBox.Text = model.ContactPerson ?? string.Empty;
                            break;


                        case "untitled3":
                            textBox.Text = model.ContactEMail ?? string.Empty;
                            break;

                        case "untitled6":
                        case "Artikelnummer_1":
                            textBox.Text = model.ArticleNumber ?? string.Empty;
                            break;

                        case "untitled7":
                        case "Menge_1":
                            textBox.Text = model.Amount.ToString();
                            break;

                        case "untitled8":
                        case "Auftragsnummer_1":
                            textBox.Text = model.OrderNumber ?? string.Empty;
                            break;

                        case "untitled9":
                        case "Lieferdatum_1":
                            textBox.Text = model.OrderDate ?? string.Empty;
                            break;

                        case "untitled10":
                        case "Rücksendegrund_1":
                            textBox.Text = model.Reason ?? string.Empty;
                            break;
                        case "Artikelnummer_5":
                            textBox.Text = model.Information ?? string.Empty;
                            break;

                    }
                }

            }

            // A relative name, so the file is written to the current working directory; the GUID
            // keeps each printout from overwriting the last one.
            var file = $"{Guid.NewGuid()}.pdf";
            doc.SaveToFile(file);

            // UseShellExecute opens the PDF with whatever program the system associates with that
            // file type.
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });




        }
    }
}
