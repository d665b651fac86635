/*
 * Applies styles to Open XML paragraphs and runs and manages the style definitions they refer to.
 * ApplyStyleToParagraph first checks the requested id with IsStyleIdInDocument, then falls back to
 * GetStyleIdFromStyleName, and creates the style through addNewStyle when neither finds it.
 * ApplyStyleToRun only links to character styles that already exist. AddStylesPartToPackage
 * creates the empty styles part that the other methods need before they can look up or add any
 * style.
 */
using System;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    public class DocxStyleMaker
    {
        public static void ApplyStyleToParagraph(MainDocumentPart doc, string styleId, string styleName, Paragraph p)
        {//If the paragraph has no ParagraphProperties object, create one.
            if (!p.Elements<ParagraphProperties>().Any())
            {
                // Prepended because paragraph properties come before the runs in a paragraph. This
                // element stays on the paragraph even when the method returns early below for lack
                // of a styles part.
                p.PrependChild<ParagraphProperties>(new ParagraphProperties());
            }
            // Get the paragraph properties element of the paragraph.
            ParagraphProperties pPr = p.Elements<ParagraphProperties>().First();
            // Get the Styles part for this document.
            StyleDefinitionsPart part = doc.StyleDefinitionsPart;

            if (part == null)
            {
                return;
            }

            // If the style does not exist, look it up by name or add it.
            if (!IsStyleIdInDocument(doc, styleId, StyleValues.Paragraph))
            {
                // Example: if id "MyHeading" is absent but a paragraph style named "Heading 1" has
                // id "Heading1", the paragraph gets "Heading1". If no name matches either, a new
                // style with the requested id and name is added and used.
                string styleid1 = GetStyleIdFromStyleName(doc, styleName);
                if (styleid1 == null)
                {
                    addNewStyle(part, styleId, styleName);
                }
                else
                    styleId = styleid1;
            }

            pPr.ParagraphStyleId = new ParagraphStyleId() { Val = styleId };
        }

        public static void ApplyStyleToRun(MainDocumentPart doc, string styleId, Run run)
        {
            if (styleId == null)
            {
                return;
            }
            // A missing styles part, or an id that is not a character-type style, leaves the run
            // untouched.
            if (doc.StyleDefinitionsPart == null || !IsStyleIdInDocument(doc, styleId, StyleValues.Character))
            {
                return;
            }

            // If the run has no RunProperties object, create one.
            if (!run.Elements<RunProperties>().Any())
            {
                run.PrependChild<RunProperties>(new RunProperties());
            }

            // Get the run properties element of the run.
            RunProperties runProperties = run.Elements<RunProperties>().First();

            if (doc.StyleDefinitionsPart == null)
            {
                return;
            }
            RunStyle rStyle = new RunStyle() { Val = styleId };

            // The RunStyle is appended after the existing run properties children; an existing
            // RunStyle is not replaced.
            runProperties.Append(new OpenXmlElement[] { rStyle });
        }

        /// <summary>
        /// Reads StyleDefinitionsPart directly, so the part must exist. A match needs both the id
        /// and the style type, so a character style with the requested id does not count in a
        /// paragraph lookup.
        /// </summary>
        public static bool IsStyleIdInDocument(MainDocumentPart doc, string styleid, StyleValues styleType)
        {
            // Get access to the Styles element for this document.
            Styles s = doc.StyleDefinitionsPart.Styles;

            // Check that there are styles and how many.
            int n = s.Elements<Style>().Count();
            if (n == 0)
            {
                return false;
            }

            // Look for a match on styleid.
            Style style = s.Elements<Style>().FirstOrDefault(st => (st.StyleId == styleid) && (st.Type == styleType));

            if (style == null)
                return false;
            else
                return true;
        }

        public static string GetStyleIdFromStyleName(MainDocumentPart doc, string styleName)
        {
            // Case-sensitive match on the display name, among paragraph styles only; returns null
            // when nothing matches. Each StyleName's parent is cast to Style, so a StyleName under
            // any other element would throw.
            return doc.StyleDefinitionsPart
                .Styles
                .Descendants<StyleName>()
                .Where(s => s.Val.Value.Equals(styleName) && ((Style)s.Parent).Type == StyleValues.Paragraph)
                .Select(n => ((Style)n.Parent).StyleId).FirstOrDefault();
        }

        private static void addNewStyle(StyleDefinitionsPart styleDefinitionsPart, string styleid, string stylename)
        {
            // Access the root element of the styles part.
            Styles styles = styleDefinitionsPart.Styles;

            // A custom paragraph style based on Normal, with Normal as the style for the following
            // paragraph.
            Style newStyle = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = styleid,
                CustomStyle = true
            };
            StyleName styleName1 = new StyleName() { Val = stylename };
            BasedOn basedOn1 = new BasedOn() { Val = "Normal" };
            NextParagraphStyle nextParagraphStyle1 = new NextParagraphStyle() { Val = "Normal" };

            newStyle.Append(new OpenXmlElement[] { styleName1 });
            newStyle.Append(new OpenXmlElement[] { basedOn1 });
            newStyle.Append(new OpenXmlElement[] { nextParagraphStyle1 });

            StyleRunProperties styleRunProperties1 = new StyleRunProperties();
            Bold bold1 = new Bold();
            Color color1 = new Color() { ThemeColor = ThemeColorValues.Accent2 };
            RunFonts runFonts1 = new RunFonts() { Ascii = "Lucida Console" };
            Italic italic1 = new Italic();
            // Word font sizes are in half-points, so 24 means 12 pt.
            FontSize fontSize1 = new FontSize() { Val = "24" };

            styleRunProperties1.Append(new OpenXmlElement[] { bold1 });
            styleRunProperties1.Append(new OpenXmlElement[] { color1 });
            styleRunProperties1.Append(new OpenXmlElement[] { runFonts1 });
            styleRunProperties1.Append(new OpenXmlElement[] { fontSize1 });
            styleRunProperties1.Append(new OpenXmlElement[] { italic1 });

            newStyle.Append(new OpenXmlElement[] { styleRunProperties1 });

            styles.Append(new OpenXmlElement[] { newStyle });
        }

        public static StyleDefinitionsPart AddStylesPartToPackage(WordprocessingDocument doc)
        {
            StyleDefinitionsPart part =
                doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>();
            // An empty Styles root is saved into the new part, so every IsStyleIdInDocument check
            // returns false until styles are appended.
            Styles root = new Styles();
            root.Save(part);
            return part;
        }
    }
}
