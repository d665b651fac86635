/*
 * Each test builds a .docx with Office2007DocumentWriter under a random temp file name and closes
 * the writer. It then reopens the file read-only with the Open XML SDK and checks the body, styles
 * and footer parts that were written. A finally block deletes the file whether or not an assertion
 * failed, so repeated runs leave nothing in the temp folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OfficeDocumentGenerator;
using R3.Avalanche.Client.Reporting.Word2007Export;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class DocxReportWriterTests
    {
        [Fact]
        public void HeadingParagraphTableAndFooterAreWrittenAndReadBack()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            try
            {
                var writer = new Office2007DocumentWriter(file);
                writer.WriteHeading(HeadingStyle.Heading_One, ParagraphObject.CreateSimpleText("After-Action Report"));
                // CreateStyle returns the id the style is stored under, and that id is what the
                // Open XML reader later finds at 848 and 850.
                var compact = writer.CreateStyle(new ParagraphStyle(HorizontalAlignment.Center) { SpaceAfterParagraph = 0 });
                writer.SetStyle(compact);
                writer.WriteParagraph(ParagraphObject.CreateSimpleText("Exercise overview", ParagraphObject.TextRunObjectStyle.Bold));
                // Clearing here keeps the compact style, set at 827, from reaching anything
                // written after this paragraph, such as the table.
                writer.ClearAllStyle();
                var table = new DocumentWriterTable(
                    new List<DocumentWriterTable.ColumnSpec> { new DocumentWriterTable.ColumnSpec(4), new DocumentWriterTable.ColumnSpec(8) },
                    new List<DocumentWriterTable.RowSpec> { new DocumentWriterTable.RowSpec(1), new DocumentWriterTable.RowSpec(1) });
                // SetContent takes the column first and the row second. At 854 the first row reads
                // "Exercise Name", "Harbour Flood", which were set at (0,0) and (1,0).
                table.SetContent(0, 0, ParagraphObject.CreateSimpleText("Exercise Name"));
                table.SetContent(1, 0, ParagraphObject.CreateSimpleText("Harbour Flood"));
                table.SetContent(0, 1, ParagraphObject.CreateSimpleText("Exercise Dates"));
                // The "\n" splits the text into separate paragraphs in one cell, which 855 checks
                // as two paragraphs, "1 May" and "2 May".
                table.SetContent(1, 1, ParagraphObject.CreateSimpleTextLines("1 May\n2 May", ParagraphObject.TextRunObjectStyle.None));
                writer.WriteTable(table);
                // The three arguments fill the footer's three parts, and only the middle one holds
                // a page-number field. At 858 that field is found as a SimpleField whose
                // instruction contains PAGE.
                writer.WriteFooter(ParagraphObject.EmptyParagraphObject, new ParagraphObject(new ParagraphObject.FieldRunObject(ParagraphObject.FieldRunObject.FieldRunType.PageNumber)), ParagraphObject.EmptyParagraphObject);
                // The file is opened for reading only after Close, so every check below sees what
                // the writer produced in full.
                writer.Close();

                using (var document = WordprocessingDocument.Open(file, false))
                {
                    var body = document.MainDocumentPart.Document.Body;
                    var paragraphs = body.Elements<Paragraph>().ToList();
                    // Paragraphs are found by their text rather than by position, so the checks do
                    // not depend on what else the writer puts in the body.
                    var heading = paragraphs.First(p => p.InnerText == "After-Action Report");
                    Assert.Equal("Heading1", heading.ParagraphProperties.ParagraphStyleId.Val.Value);
                    var overview = paragraphs.First(p => p.InnerText == "Exercise overview");
                    Assert.Equal(compact, overview.ParagraphProperties.ParagraphStyleId.Val.Value);
                    Assert.NotNull(overview.Descendants<Bold>().FirstOrDefault());
                    // The custom style has to be defined in the styles part as well as referenced
                    // by the paragraph, or Word would have no definition for the id.
                    Assert.Contains(document.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>(), s => s.StyleId == compact);

                    var rows = body.Elements<Table>().Single().Elements<TableRow>().ToList();
                    Assert.Equal(2, rows.Count);
                    // Comparing each cell's InnerText shows the content of both columns in the
                    // first row.
                    Assert.Equal(new[] { "Exercise Name", "Harbour Flood" }, rows[0].Elements<TableCell>().Select(c => c.InnerText));
                    Assert.Equal(new[] { "1 May", "2 May" }, rows[1].Elements<TableCell>().ElementAt(1).Elements<Paragraph>().Select(p => p.InnerText));

                    var footer = document.MainDocumentPart.FooterParts.Single().Footer;
                    Assert.Contains(footer.Descendants<SimpleField>(), f => f.Instruction.Value.Contains("PAGE"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BoldItalicAndUnderlinedRunsKeepTheirOwnFormatting()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            try
            {
                var writer = new Office2007DocumentWriter(file);
                writer.WriteParagraph(new ParagraphObject(
                    new ParagraphObject.TextRunObject("Key finding", ParagraphObject.TextRunObjectStyle.Bold | ParagraphObject.TextRunObjectStyle.Italic),
                    new ParagraphObject.TextRunObject("Action owner", ParagraphObject.TextRunObjectStyle.Underline)));
                writer.Close();

                using (var document = WordprocessingDocument.Open(file, false))
                {
                    var runs = document.MainDocumentPart.Document.Body.Descendants<Run>().ToList();
                    var finding = runs.Single(r => r.InnerText == "Key finding").RunProperties;
                    Assert.NotNull(finding.Bold);
                    Assert.NotNull(finding.Italic);
                    // Checking the formatting that each run must not have shows that one run's
                    // flags do not leak into its neighbour.
                    Assert.Null(finding.Underline);
                    var owner = runs.Single(r => r.InnerText == "Action owner").RunProperties;
                    Assert.Null(owner.Bold);
                    Assert.Null(owner.Italic);
                    Assert.NotNull(owner.Underline);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnInlineLeftIndentationIsWrittenAsAWholeNumber()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            try
            {
                var writer = new Office2007DocumentWriter(file);
                writer.SetInlineStyle(new ParagraphStyle { LeftIndentationInCm = 1 });
                writer.WriteParagraph(ParagraphObject.CreateSimpleText("Recommendations"));
                writer.Close();

                using (var document = WordprocessingDocument.Open(file, false))
                {
                    var paragraph = document.MainDocumentPart.Document.Body.Elements<Paragraph>().Single(p => p.InnerText == "Recommendations");
                    // The indentation is compared as the exact string "283", so a value written
                    // with a decimal part would fail the test.
                    Assert.Equal("283", paragraph.ParagraphProperties.Elements<Indentation>().Single().Left.Value);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
