namespace R3.Avalanche.Extensibility.Reporting.Docx {
    using System;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    using Castle.Core.Internal;

    using R3.Avalanche.Client.Reporting.Word2007Export;

    /// <summary>Class to insert content at insert tags into an OpenXml file.</summary>
    public class SimpleDocxWriter {
        /// <summary>The write text.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="placeholder">The place holder (DocX bookmark).</param>
        /// <param name="text">The text.</param>
        /// <param name="styleId">The style Id.</param>
        public static void WriteText(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, string text, string styleId = null) {
            // A Text must live inside a Run. Outside a run, a full Run is built; inside one, a
            // bare Text is enough.
            if (placeholder.Ancestors<Run>().FirstOrDefault() == null) {
                placeholder.Parent.ReplaceChild(GetRunElementForText(text, placeholder as SimpleField), placeholder);
            }
            else {
                placeholder.Parent.ReplaceChild(new Text(text), placeholder);
            }
        }

        /// <summary>The write text paragraph.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="placeholder">The place holder (DocX bookmark).</param>
        /// <param name="text">The text.</param>
        /// <param name="styleId">The style Id.</param>
        public static void WriteTextParagraph(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, string text, string styleId) {
            var paragraph = new Paragraph(new Run(new Text(text)));
            if (!styleId.IsNullOrEmpty()) {
                DocxStyleMaker.ApplyStyleToParagraph(mainDocumentPart, styleId, null, paragraph);
            }

            // The paragraph goes before the placeholder, which stays, so repeated calls appear in
            // call order above it.
            placeholder.InsertBeforeSelf(paragraph);
        }

        /// <summary>The write heading paragraph.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="placeholder">The place holder (DocX bookmark).</param>
        /// <param name="heading">The heading.</param>
        /// <param name="headingLevel">The heading level.</param>
        public static void WriteHeadingParagraph(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, string heading, int headingLevel) {
            Paragraph paragraph = new Paragraph(new Run(new Text(heading)));
            ApplyHeadingStyleToParagraph(mainDocumentPart, paragraph, headingLevel);
            // As with body paragraphs, the placeholder stays and headings stack above it.
            placeholder.InsertBeforeSelf(paragraph);
        }

        /// <summary>The write inline heading and text paragraph.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="placeholder">The place holder (DocX bookmark).</param>
        /// <param name="heading">The heading.</param>
        /// <param name="text">The text.</param>
        /// <param name="headingStyleId">The heading style Id.</param>
        /// <param name="bodyTextStyleId">The body text style Id.</param>
        public static void WriteInlineHeadingAndTextParagraph(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, string heading, string text, string headingStyleId, string bodyTextStyleId = "BodyText") {
            Run run = new Run(new Text(text));
            Run labelRun = new Run(new Text($"{heading}:"));

            // Preserve keeps Word from dropping the two spaces between label and text.
            Run spaceRun = new Run(new Text("  ") {
                Space = SpaceProcessingModeValues.Preserve,
            });

            // The heading style goes on the label run only; the paragraph takes the body text
            // style.
            DocxStyleMaker.ApplyStyleToRun(mainDocumentPart, headingStyleId, labelRun);

            Paragraph paragraph = new Paragraph(labelRun, spaceRun, run);
            DocxStyleMaker.ApplyStyleToParagraph(mainDocumentPart, bodyTextStyleId, null, paragraph);

            placeholder.InsertBeforeSelf(paragraph);
        }

        /// <summary>The apply heading style to paragraph.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="p">The paragraph.</param>
        /// <param name="level">The heading level.</param>
        public static void ApplyHeadingStyleToParagraph(MainDocumentPart mainDocumentPart, Paragraph p, int level) {
            // Level 2 gives "Heading2" and "heading 2".
            string heading = $"Heading{level}";
            string hidden = $"heading {level}";

            DocxStyleMaker.ApplyStyleToParagraph(mainDocumentPart, heading, hidden, p);
        }

        /// <summary>The get run element for text.</summary>
     /// <param name="text">The text.</param>
     /// <param name="placeHolder">The place Holder (DocX bookmark).</param>
     /// <returns>The run element retrieved.</returns>
        public static Run GetRunElementForText(string text, SimpleField placeHolder) {
            string runProperties = null;

            if (placeHolder != null) {
                // Only the first RunProperties in document order is used. It is copied through its
                // XML so the new run does not take the field's own element.
                foreach (var descendant in placeHolder.Descendants<RunProperties>()) {
                    runProperties = descendant.OuterXml;
                    break;
                }
            }

            Run run = new Run();

            if (!string.IsNullOrEmpty(runProperties)) {
                run.AppendChild(new RunProperties(runProperties));
            }

            // Null or empty text yields a run with formatting only, and the placeholder is still
            // replaced.
            if (string.IsNullOrEmpty(text)) {
                return run;
            }

            // For example, "a\tb\nc" gives Text "a", TabChar, Text "b", Break, Text "c". A "\r"
            // before "\n" stays in the text.
            var lines = text.Split(new[] { "\n" }, StringSplitOptions.None);
            bool firstLine = true;
            foreach (var line in lines) {
                if (!firstLine) {
                    run.AppendChild(new Break());
                }

                firstLine = false;
                var tabs = line.Split(new[] { "\t" }, StringSplitOptions.None);
                bool firstTab = true;

                // Consecutive tabs leave an empty Text between the TabChars.
                foreach (string tabLine in tabs) {
                    if (!firstTab)
                        run.AppendChild(new TabChar());
                    run.AppendChild(new Text(tabLine));
                    firstTab = false;
                }
            }

            return run;
        }

        /// <summary>The insert element.</summary>
        /// <param name="mainDocumentPart">The main Document Part.</param>
        /// <param name="placeholder">The place Holder (DocX bookmark).</param>
        /// <param name="openXmlElement">The OpenXmlElement.</param>
        public static void InsertElement(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, OpenXmlElement openXmlElement) {
            // These are separate checks. Any other element type inserts nothing and leaves the
            // placeholder in the document.
            if (openXmlElement is Text) {
                InsertElementText(placeholder, openXmlElement as Text);
            }

            if (openXmlElement is Run) {
                InsertElementRun(placeholder, openXmlElement as Run);
            }

            if (openXmlElement is Paragraph) {
                InsertElementParagraph(placeholder, openXmlElement as Paragraph);
            }

            if (openXmlElement is Table) {
                InsertElementTable(placeholder, openXmlElement as Table);
            }
        }

        /// <summary>The insert element text.</summary>
        /// <param name="placeholder">The place Holder (DocX bookmark).</param>
        /// <param name="openXmlElement">The OpenXmlElement.</param>
        public static void InsertElementText(OpenXmlElement placeholder, Text openXmlElement) {
            var text = openXmlElement.InnerText;
            if (placeholder.Ancestors<Run>().FirstOrDefault() == null) {
                placeholder.Parent.ReplaceChild(GetRunElementForText(text, placeholder as SimpleField), placeholder);
            }
            else {
                placeholder.Parent.ReplaceChild(new Text(text), placeholder);
            }
        }

        /// <summary>The insert element run.</summary>
        /// <param name="placeholder">The place Holder (DocX bookmark).</param>
        /// <param name="run">The run.</param>
        public static void InsertElementRun(OpenXmlElement placeholder, Run run) {
            // Inside a run, the whole enclosing run is replaced, not just the placeholder, so
            // other content of that run is lost.
            var ancestorRun = placeholder.Ancestors<Run>().FirstOrDefault();
            if (ancestorRun == null) {
                placeholder.Parent.ReplaceChild(run, placeholder);
            }
            else {
                ancestorRun.Parent.ReplaceChild(run, ancestorRun);
            }
        }

        /// <summary>The insert element paragraph.</summary>
        /// <param name="placeholder">The place Holder (DocX bookmark).</param>
        /// <param name="paragraph">The paragraph.</param>
        public static void InsertElementParagraph(OpenXmlElement placeholder, Paragraph paragraph) {
            var ancestorParagraph = placeholder.Ancestors<Paragraph>().FirstOrDefault();
            if (ancestorParagraph != null) {
                try {
                    var syncParaElements = paragraph.ChildElements.OfType<Run>();
                    if (syncParaElements == null) {
                        return;
                    }

                    var index = 0;
                    // ToList takes a snapshot, because children are removed from the source while
                    // iterating. Each child is detached before InsertAt, since the SDK rejects an
                    // element that still has a parent. index++ keeps the source order at the start
                    // of the template paragraph.
                    foreach (var av in paragraph.ChildElements.ToList()) {
                        paragraph.RemoveChild(av);
                        ancestorParagraph.InsertAt(av, index++);
                    }

                    // The placeholder is detached from its own parent, which may be the paragraph
                    // or an element nested inside it.
                    placeholder.Remove();
                }
                catch (Exception exception) {
                    Console.WriteLine(exception.ToString());
                }

                return;
            }

            var ancestorRun = placeholder.Ancestors<Run>().FirstOrDefault();
            if (ancestorRun == null) {
                return;
            }

            var paraElements = paragraph.ChildElements.OfType<Run>();
            if (paraElements == null) {
                return;
            }

            // The runs are cloned because the originals still belong to the source paragraph and
            // cannot be attached elsewhere.
            foreach (Run element in paraElements) {
                ancestorRun.InsertBeforeSelf(element.CloneNode(true));
            }

            // The template run goes only after its replacements are inserted before it, so they
            // keep its position.
            ancestorRun.Remove();
        }

        /// <summary>The insert element table.</summary>
        /// <param name="placeholder">The place Holder (DocX bookmark).</param>
        /// <param name="table">The table to add at the placeholder.</param>
        public static void InsertElementTable(OpenXmlElement placeholder, Table table) {
            var ancestorParagraph = placeholder.Ancestors<Paragraph>().FirstOrDefault();
            if (ancestorParagraph == null) {
                return;
            }

            // A table cannot sit inside a paragraph, so it replaces the whole containing
            // paragraph, including any other content in it. Without a paragraph ancestor nothing
            // is inserted.
            ancestorParagraph.InsertBeforeSelf(table);
            ancestorParagraph.Remove();
        }

        /// <summary>
        /// Method to add "[REPEAT]" text to support cell formatting for a merged data table.
        /// </summary>
        /// <param name="dataTable">
        /// The data table in need of cell grouping.
        /// </param>
        /// <param name="columns">
        /// Array of columns to check for repetative text.
        /// </param>
        public static void MergeDataTableHierarchy(System.Data.DataTable dataTable, params string[] columns) {
            // Each column is scanned on its own down the whole table, and the comparison uses the
            // original text of the previous row, not the marker. So A, A, A, B, A becomes A,
            // [REPEAT], [REPEAT], B, A.
            foreach (string columnName in columns) {
                // Because this starts empty, an empty first cell (a DBNull also gives an empty
                // string) is marked "[REPEAT]" too.
                string priorText = string.Empty;
                foreach (System.Data.DataRow dataRow in dataTable.Rows) {
                    string cellText = dataRow[columnName].ToString();
                    if (priorText == cellText) {
                        dataRow[columnName] = "[REPEAT]";
                    }

                    priorText = cellText;
                }
            }
        }

       /// <summary>The write text as highlighted run.</summary>
        /// <param name="text">The text to place in the highlighted run.</param>
        /// <returns>
        /// The highlighted run.
        /// </returns>
        public static OpenXmlElement GetHighlightedRun(string text) {
            var txt = new Text(text);

            var run = new Run();

            //  the run is highlighted using RunProperties.
            var rPr = new RunProperties {
                Highlight = new Highlight {
                    Val = HighlightColorValues.Yellow
                }
            };

            // RunProperties must be the first child of a Run, so it is appended before the text.
            run.AppendChild(rPr);

            run.AppendChild(txt);
            
            return run;
        }
    }
}
