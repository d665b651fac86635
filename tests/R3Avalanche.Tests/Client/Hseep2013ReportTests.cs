/*
 * Checks that DocxBuilder.InsertElement replaces MERGEFIELD placeholders in a Word document with
 * content that is generated for them. The first test gives each field of
 * Hseep2013TemplateFieldGroup its own placeholder paragraph and asks that field's Template
 * delegate for the replacement. It then saves to a temporary file, reopens it and counts what took
 * the placeholders' places. The second test does the same in memory for one field nested in a
 * run-level content control.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class Hseep2013ReportTests
    {
        [Fact]
        public void EveryHseep2013FieldIsWrittenIntoItsPlaceholderAndReadBack()
        {
            // A random name in the temp folder keeps concurrent runs apart, and the finally block
            // deletes the file whatever the assertions do.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            try
            {
                // GetFields and every Template call get null as their context argument, so the
                // test expects each field to build its element without one.
                var fields = new Hseep2013TemplateFieldGroup().GetFields(null).ToList();
                using (var document = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    var main = document.AddMainDocumentPart();
                    main.Document = new Document(new Body());
                    // The list is kept so that placeholders[i] pairs with fields[i] in the insert
                    // loop below; each placeholder sits alone in its own paragraph.
                    var placeholders = fields.Select(field => new SimpleField { Instruction = " MERGEFIELD " + field.Token + " " }).ToList();
                    foreach (var placeholder in placeholders)
                        main.Document.Body.Append(new Paragraph(placeholder));

                    var builder = new DocxBuilder(document);
                    for (int i = 0; i < fields.Count; i++)
                        builder.InsertElement(placeholders[i], fields[i].Template(fields[i], null, builder));
                    // Saving inside the using block writes the changed body into the package, so
                    // the reopened file sees the replacements.
                    main.Document.Save();
                }

                using (var document = WordprocessingDocument.Open(file, false))
                {
                    var body = document.MainDocumentPart.Document.Body;
                    Assert.Empty(body.Descendants<SimpleField>());
                    Assert.Contains(body.Elements<Paragraph>(), p => p.InnerText == "[TODO]");
                    // Top-level paragraphs plus tables must add up to the field count, so each
                    // field yields one body-level block: with 10 fields, for example, 7 paragraphs
                    // and 3 tables would pass.
                    Assert.Equal(fields.Count, body.Elements<Paragraph>().Count() + body.Elements<Table>().Count());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AParagraphReplacesAPlaceholderInsideAContentControl()
        {
            using (var stream = new MemoryStream())
            using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = document.AddMainDocumentPart();
                var placeholder = new SimpleField { Instruction = " MERGEFIELD ExerciseName " };
                // The field sits in SdtContentRun, inside SdtRun, inside a paragraph. The
                // assertions below require the body to end with a single top-level paragraph whose
                // whole text is the inserted one and in which no field remains.
                main.Document = new Document(new Body(new Paragraph(new SdtRun(new SdtContentRun(placeholder)))));

                new DocxBuilder(document).InsertElement(placeholder, new Paragraph(new Run(new Text("Harbour Flood"))));

                var paragraph = main.Document.Body.Elements<Paragraph>().Single();
                Assert.Empty(paragraph.Descendants<SimpleField>());
                Assert.Equal("Harbour Flood", paragraph.InnerText);
            }
        }
    }
}
