/*
 * Splits line-based markup into WPF FlowDocument pages that each fit one fixed text area. The text
 * is first cut into MarkedUpParagraph records: plain lines, '*' bullet lines, and '#' numbered
 * lines with an optional "#[n]" number. Paragraphs are then added one at a time to a fresh
 * document, and its paginator recounts pages after each addition. A paragraph that pushes the
 * count past one is taken back and opens the next page. For each page the matching markup is
 * rebuilt with explicit list numbers, so that page's markup re-parses to the same numbering on its
 * own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Common {
    public class TextMarkupPaginationHelper {
        private readonly FontFamily fontFamily;
        private readonly double fontSize;
        private readonly Size textAreaSize;

        /// <summary>
        /// Defaults are Arial at size 30 in a 960x540 area.
        /// </summary>
        public TextMarkupPaginationHelper() {
            this.fontFamily = new FontFamily("Arial");
            this.fontSize = 30;
            this.textAreaSize = new Size(960, 540);
        }

        public TextMarkupPaginationHelper(FontFamily fontFamily, double fontSize, Size textAreaSize) {
            this.fontFamily = fontFamily;
            this.fontSize = fontSize;
            this.textAreaSize = textAreaSize;
        }

        public double FontSize { get { return fontSize; } }

        /// <summary>
        /// Both outputs are built fresh and kept in step, so paginatedPages[i] is the rendering of
        /// paginatedMarkup[i]. Null or empty input returns two empty lists.
        /// </summary>
        public void PaginateText(string allMarkup, out List<FlowDocument> paginatedPages, out List<string> paginatedMarkup) {
            paginatedPages = new List<FlowDocument>();
            paginatedMarkup = new List<string>();

            if (string.IsNullOrEmpty(allMarkup)) {
                return;
            }

            List<MarkedUpParagraph> availableMarkup = splitIntoMarkedUpParagraphs(allMarkup);

            // Every pass takes at least one paragraph, because the first block on a page is kept
            // even when it overflows, so the loop ends.
            while (availableMarkup.Count > 0) {

                FlowDocument document;
                string pageMarkup;

                using (new SpeedProfiler("TextMarkupPaginationHelper.PaginateText - creating FlowDocument")) {
                    availableMarkup = paginateTextUpToAPage(availableMarkup, out pageMarkup, out document);
                }

                paginatedMarkup.Add(pageMarkup);
                paginatedPages.Add(document);
            }
        }

        /// <summary>
        /// Fills one new page and returns the paragraphs that did not fit. It works on a copy, so
        /// the caller's list is not changed.
        /// </summary>
        List<MarkedUpParagraph> paginateTextUpToAPage(List<MarkedUpParagraph> availableMarkup, out string pageMarkup, out FlowDocument pageDocument) {
            using (new SpeedProfiler("TextMarkupPaginationHelper.paginateTextUpToAPage - part 1")) {
                pageDocument = new FlowDocument();
                pageDocument.FontFamily = this.fontFamily;
                pageDocument.FontSize = this.fontSize;
                // PagePadding of 10 on each side is laid out inside textAreaSize, so it reduces
                // the room left for text.
                pageDocument.Foreground = Brushes.White;
                pageDocument.PagePadding = new Thickness(10);
            }

            var pageMarkupParagraphs = new List<string>();
            var remainingMarkup = new List<MarkedUpParagraph>(availableMarkup);

            using (new SpeedProfiler("TextMarkupPaginationHelper.paginateTextUpToAPage - part 2")) {
                Block block;
                // A null block means either that nothing is left or that the next paragraph did
                // not fit; in both cases the page is closed.
                do {
                    block = remainingMarkup.Count > 0
                                ? getNextParagraphFittingOnCurrentPageAndAddItIfItFits(remainingMarkup, pageDocument)
                                : null;

                    if (block != null) {
                        // FixedMarkup is stored instead of OriginalMarkup so numbered items keep
                        // their numbers when this page's markup is parsed alone: "#Item" with
                        // ListIndex 3 is stored as "#[3]Item".
                        pageMarkupParagraphs.Add(remainingMarkup[0].FixedMarkup);
                        remainingMarkup.RemoveAt(0);
                    }
                } while (block != null);
            }

            // The lines are joined with CRLF; splitIntoMarkedUpParagraphs splits on '\n' and trims
            // '\r', so the joined text parses back into the same lines.
            pageMarkup = String.Join("\r\n", pageMarkupParagraphs.ToArray());

            return remainingMarkup;
        }

        /// <summary>
        /// Renders the first paragraph as a block and appends it to document. The block is kept
        /// only if the document still lays out as one page of textAreaSize. It returns the block
        /// when kept and null when removed, and leaves the list alone, because the caller removes
        /// the paragraph.
        /// </summary>
        Block getNextParagraphFittingOnCurrentPageAndAddItIfItFits(List<MarkedUpParagraph> availableMarkup, FlowDocument document) {
            if (availableMarkup.Count == 0) { return null; }

            Block nextBlock;

            using (new SpeedProfiler("TextMarkupPaginationHelper.getNextParagraphFittingOnCurrentPageAndAddItIfItFits - part 1")) {
                MarkedUpParagraph markup = availableMarkup[0];
                string text = markup.Text;

                switch (markup.MarkerStyle) {
                    case TextMarkerStyle.None:
                        nextBlock = new Paragraph(new Run(text)) {
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            TextAlignment = markup.TextAlignment
                        };
                        break;
                    case TextMarkerStyle.Disc:
                    case TextMarkerStyle.Decimal:
                        // Each list line becomes its own one-item List, and StartIndex carries the
                        // paragraph's number so consecutive lists read as one continuous list.
                        // ListIndex -1, as bullet items have, maps to 999, which a disc marker
                        // does not show.
                        nextBlock = new List {
                            Padding = new Thickness(60, 0, 0, 0),
                            MarkerStyle = markup.MarkerStyle,
                            StartIndex = markup.ListIndex == -1 ? 999 : markup.ListIndex,
                            ListItems = {
                                new ListItem(
                                    new Paragraph(new Run(text)) {
                                        Padding = new Thickness(0, 0, 0, 0)
                                    }
                                )
                            }
                        };
                        break;
                    default:
                        // interpretMarkup produces only None, Disc and Decimal.
                        throw new ArgumentOutOfRangeException();
                }
            }

            using (new SpeedProfiler("TextMarkupPaginationHelper.getNextParagraphFittingOnCurrentPageAndAddItIfItFits - part 2")) {
                document.Blocks.Add(nextBlock);
            }

            bool newPageWasCreated;

            using (new SpeedProfiler("TextMarkupPaginationHelper.getNextParagraphFittingOnCurrentPageAndAddItIfItFits - part 3")) {
                IDocumentPaginatorSource paginatorSource = document;

                // Caution - The PageCount property does't get updated until after ComputePageCount is called.
                DocumentPaginator paginator = paginatorSource.DocumentPaginator;
                // PageSize must be set before ComputePageCount, or the page count is not measured
                // against the text area.
                paginator.PageSize = this.textAreaSize;
                paginator.ComputePageCount();
                newPageWasCreated = paginator.PageCount > 1;
            }

            using (new SpeedProfiler("TextMarkupPaginationHelper.getNextParagraphFittingOnCurrentPageAndAddItIfItFits - part 4")) {
                if (newPageWasCreated) {
                    // When the page's first block already overflows, it is kept anyway, with a
                    // message on the console, so the page is never empty and pagination moves on.
                    if (document.Blocks.Count == 1) {
                        Console.WriteLine(new ArgumentException("This should never happen - a single block should always fit on its own page"));
                        return nextBlock;
                    } else {
                        // Taking the block back out returns the document to its last fitting
                        // state.
                        document.Blocks.Remove(nextBlock);
                        return null;
                    }
                } else {
                    return nextBlock;
                }
            }
        }

        /// <summary>
        /// Splits on '\n' and trims trailing CR. lastListIndex is carried from line to line so
        /// unnumbered '#' lines continue counting from the line before.
        /// </summary>
        static List<MarkedUpParagraph> splitIntoMarkedUpParagraphs(string markup) {
            if (string.IsNullOrEmpty(markup)) { return null; }

            var markupParagraphs = new List<MarkedUpParagraph>();
            string[] paragraphs = markup.Split('\n');
            int lastListIndex = 0;

            for (int i = 0; i < paragraphs.Length; i++) {
                string paragraph = paragraphs[i].TrimEnd('\r', '\n');

                // An empty line is dropped only when it is last: "a\nb\n" gives two paragraphs.
                // Empty lines elsewhere become empty paragraphs that take up vertical space.
                if (string.IsNullOrEmpty(paragraph)) {
                    if (i == paragraphs.Length - 1) {
                        continue;
                    }
                }

                TextMarkerStyle markerStyle;
                // Any line not starting with '#' resets lastListIndex to -1, so numbering restarts
                // at 1: lines "#a", "#b", "x", "#c" get 1, 2, -1, 1.
                string text = interpretMarkup(paragraph, lastListIndex, out markerStyle, out lastListIndex);

                // Text is centred only when the whole markup is a single plain line; everything
                // else is left aligned.
                TextAlignment textAlignment = (markerStyle == TextMarkerStyle.None && paragraphs.Length == 1) ? TextAlignment.Center : TextAlignment.Left;

                markupParagraphs.Add(new MarkedUpParagraph(textAlignment, markerStyle, lastListIndex, text, paragraph));
            }

            return markupParagraphs;
        }

        /// <summary>
        /// Copies content by saving the source's whole text range as a XamlPackage into memory and
        /// loading it into a new, empty document.
        /// </summary>
        public static FlowDocument CloneDocument(FlowDocument source) {
            FlowDocument clonedDocument = new FlowDocument();

            TextRange sourceTextRange = new TextRange(source.ContentStart, source.ContentEnd);
            MemoryStream stream = new MemoryStream();
            sourceTextRange.Save(stream, DataFormats.XamlPackage);
            // The stream is rewound so Load reads from the beginning.
            stream.Position = 0;

            TextRange cloneTextRange = new TextRange(clonedDocument.ContentEnd, clonedDocument.ContentEnd);
            cloneTextRange.Load(stream, DataFormats.XamlPackage);

            return clonedDocument;
        }

        /// <summary>
        /// Sorts a line by its first character. '*' gives a disc bullet with the star removed, '#'
        /// gives a numbered item via DetectAndRemoveNumberingMarkup, and anything else is plain
        /// text. An empty line gives empty plain text. Non-numbered results report -1.
        /// </summary>
        static string interpretMarkup(string markup_line, int previous_list_index, out TextMarkerStyle marker_style, out int specified_list_index) {
            if (string.IsNullOrEmpty(markup_line)) {
                marker_style = TextMarkerStyle.None;
                specified_list_index = -1;
                return "";
            }

            char firstChar = markup_line[0];

            if (firstChar == '*') {
                marker_style = TextMarkerStyle.Disc;
                specified_list_index = -1;
                return markup_line.Substring(1, markup_line.Length - 1);
            } else if (firstChar == '#') {
                marker_style = TextMarkerStyle.Decimal;
                return DetectAndRemoveNumberingMarkup(markup_line, previous_list_index, out specified_list_index);
            } else {
                marker_style = TextMarkerStyle.None;
                specified_list_index = -1;
                return markup_line;
            }
        }

        /// <summary>
        /// The regex matches "#[n]" only at the start of the line. A positive integer n strips the
        /// whole "#[n]" and reports n. Otherwise only the '#' is stripped and counting continues: a
        /// previous -1 gives 1, and 4 gives 5. "#[0]x" fails the &gt;0 test and yields "[0]x" with
        /// the next number.
        /// </summary>
        public static string DetectAndRemoveNumberingMarkup(string markup_line, int previous_list_index, out int next_list_index) {
            var rx = new System.Text.RegularExpressions.Regex(@"^#\[([^\]]*)\]");
            System.Text.RegularExpressions.Match m = rx.Match(markup_line);

            int specifiednumber;

            if (m.Success && int.TryParse(m.Groups[1].Value, out specifiednumber) && specifiednumber > 0) {
                var result = markup_line.Remove(m.Groups[0].Index, m.Groups[0].Length);
                next_list_index = specifiednumber;
                return result;
            } else {
                next_list_index = previous_list_index == -1 ? 1 : previous_list_index + 1;
                return markup_line.Substring(1, markup_line.Length - 1);
            }
        }
    }

    /// <summary>
    /// One parsed line: its display text, alignment, marker, list number and source line.
    /// </summary>
    public class MarkedUpParagraph {
        public TextAlignment TextAlignment;
        public TextMarkerStyle MarkerStyle;
        public int ListIndex;

        public string Text;
        public string OriginalMarkup;

        /// <summary>
        /// MarkerStyle is not set here and keeps the enum's default value.
        /// </summary>
        public MarkedUpParagraph(TextAlignment paragraphAlignment, string text, string originalMarkup) {
            this.TextAlignment = paragraphAlignment;
            ListIndex = -1;
            Text = text;
            OriginalMarkup = originalMarkup;
        }

        public MarkedUpParagraph(TextAlignment paragraphAlignment, TextMarkerStyle markerStyle, int listIndex, string text, string originalMarkup) {
            OriginalMarkup = originalMarkup;
            TextAlignment = paragraphAlignment;
            MarkerStyle = markerStyle;
            ListIndex = listIndex;
            Text = text;
        }

        /// <summary>
        /// Returns the original markup of a numbered list item with its list index written out
        /// explicitly (ex. "#[3]Item 3"), so that a page starting part-way through a list keeps its numbering.
        /// </summary>
        public string FixedMarkup {
            get {
                // Only the stripped text from DetectAndRemoveNumberingMarkup is used, so an
                // existing "#[n]" is replaced, not doubled: "#[2]x" with ListIndex 2 stays
                // "#[2]x".
                if (ListIndex >= 1 && OriginalMarkup.StartsWith("#")) {
                    int dummyForNowUnused;
                    string markupWithoutListIndex = TextMarkupPaginationHelper.DetectAndRemoveNumberingMarkup(OriginalMarkup, 1, out dummyForNowUnused);
                    return String.Format("#[{0}]{1}", ListIndex, markupWithoutListIndex);
                } else {
                    return OriginalMarkup;
                }
            }
        }
    }
}
