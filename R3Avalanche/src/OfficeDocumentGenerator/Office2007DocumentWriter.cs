/*
 * Writes a Word .docx package through the Open XML SDK. The constructor creates the file with a
 * body, a style part filled from a resource string and an empty numbering part. The public Write
 * methods then append paragraphs, headings, lists, tables, images and page breaks to the body in
 * call order. A current style id and a current inline ParagraphStyle, set by SetStyle,
 * SetInlineStyle and ClearAllStyle, are read by later writes, so they must be set before the
 * content they should shape. List pointers only record per-list, per-level metadata. The numbering
 * definitions, section properties and header/footer references are built in Close, which must be
 * the last call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using R3.Avalanche.Client.Reporting.Word2007Export;
using R3.Avalanche.Utils;
using A = DocumentFormat.OpenXml.Drawing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace OfficeDocumentGenerator
{
    /// <summary>
    /// Holds one open WordprocessingDocument for its whole life. Every instance method writes into
    /// that package, while the static WriteImage and generatePicture work only on what they are
    /// given.
    /// </summary>
    public class Office2007DocumentWriter : IDocumentWriter
    {
        /// <summary>
        /// Points per centimetre (72 / 2.54); cmToPoint and cmToDXA build on it, e.g. 2 cm gives
        /// 56.69 pt.
        /// </summary>
        private const float POINT_PER_CM = 28.3464567f;
        /// <summary>
        /// English Metric Units per centimetre, used for DrawingML extents: a 5 cm wide image gets
        /// Cx = 1,800,000.
        /// </summary>
        private const float EMU_PER_CM = 360000f;
        /// <summary>
        /// Set as the Uri of GraphicData so the drawing's content is read as a picture element.
        /// </summary>
        private const string PICTURE_URI = "http://schemas.openxmlformats.org/drawingml/2006/picture";
        /// <summary>
        /// Expression-bodied, so each read yields a new Paragraph. An Open XML element that already
        /// has a parent can't be appended again, so one shared instance would fail on the second
        /// WriteNewLine.
        /// </summary>
        private static Paragraph EMPTY_PARAGRAPH => new Paragraph();
        /// <summary>
        /// Opened in the constructor and closed in Close.
        /// </summary>
        private WordprocessingDocument wordDocument;
        /// <summary>
        /// Cached reference to the document body; all Write methods append here, so content order
        /// equals call order.
        /// </summary>
        private Body mainDocumentBody;
        private string documentFile;

        /// <summary>
        /// Per-list record keyed by level index; one exists for each list id handed out by
        /// createListPointer.
        /// </summary>
        class ListMetadata
        {
            public readonly int ListId;
            /// <summary>
            /// Maps a level index to its metadata; filled lazily by GetLevelMetadata and read back
            /// when numbering is generated.
            /// </summary>
            public Dictionary<int, LevelMetadata> ListMetadataPerLevel = new Dictionary<int, LevelMetadata>();

            public ListMetadata(int listId)
            {
                ListId = listId;
            }

            /// <summary>
            /// Returns the level's record, creating and storing an empty one on first request, so a
            /// lookup never fails but can add a level whose ListPointer is still null.
            /// </summary>
            public LevelMetadata GetLevelMetadata(int levelId)
            {
                if (ListMetadataPerLevel.ContainsKey(levelId))
                {
                    return ListMetadataPerLevel[levelId];
                }
                var level_meta = new LevelMetadata(levelId);
                      
                ListMetadataPerLevel[levelId] = level_meta;
                return level_meta;
            }
        }

        /// <summary>
        /// Geometry and bullet look of one list level, turned into a numbering Level at Close.
        /// </summary>
        class LevelMetadata
        {
            /// <summary>
            /// Set once when the level is first created; a non-null value marks the level as taken,
            /// which makes createListPointer open a new list instead.
            /// </summary>
            public ListPointerObject ListPointer;
            public int LevelIndex;
            public Image Image;
            public string BulletChar;
            /// <summary>
            /// Hanging indent of this level in cm; it is also added to the left offset of every
            /// deeper level.
            /// </summary>
            public double HangingInCM;
            /// <summary>
            /// Left offset in cm relative to the level below.
            /// </summary>
            public double RelativeLeftInCM;

            public LevelMetadata(int levelId)
            {
                LevelIndex = levelId;
            }

            /// <summary>
            /// Sums this level's RelativeLeftInCM with the RelativeLeftInCM and HangingInCM of
            /// every lower level in the same list. Example: level 2 with relative 0.5, over level 1
            /// (0.4, hanging 0.6) and level 0 (1.0, hanging 0.6), gives 0.5 + 1.0 + 1.6 = 3.1 cm.
            /// Lower levels are present because a level is only created from a parent one level
            /// below.
            /// </summary>
            public double GetCurrentAbsoluteLeftValue(Dictionary<int, ListMetadata> metadataPerListId)
            {
                int listId = ListPointer.ListId;
                int levelIndex = ListPointer.ListLevel;
                var listMetadata = metadataPerListId[listId];
                double absoluteLeft = RelativeLeftInCM;
                for (int i = levelIndex-1; i >= 0; i--)
                {
                    var levelMetadata = listMetadata.GetLevelMetadata(i);
                    absoluteLeft += levelMetadata.RelativeLeftInCM + levelMetadata.HangingInCM;
                }
                return absoluteLeft;
            }
        }

        /// <summary>
        /// Style id applied by WriteParagraph and WriteImage; null means no ParagraphStyleId unless
        /// the inline style has one.
        /// </summary>
        private string currentStyle;
        /// <summary>
        /// Inline formatting merged into paragraphs, lists and tables; it is also read at Close for
        /// list level justification.
        /// </summary>
        private ParagraphStyle currentInlineStyle;

        /// <summary>
        /// Counters for picture bullets, generated styles and lists; each only grows, so ids stay
        /// unique within one writer.
        /// </summary>
        int nextPictureBulletId = 1;
        int nextStyleId = 1;
        int nextListId = 1;
        /// <summary>
        /// Maps a list id to its metadata; saveNumberingData turns each entry into one abstract
        /// numbering and one numbering instance.
        /// </summary>
        Dictionary<int, ListMetadata> metadataPerListId = new Dictionary<int, ListMetadata>();

        /// <summary>
        /// Creates the package at documentFile right away and builds the minimal part tree that
        /// every later call relies on.
        /// </summary>
        public Office2007DocumentWriter(string documentFile)
        {
            this.documentFile = documentFile;
            wordDocument = WordprocessingDocument.Create(documentFile, WordprocessingDocumentType.Document);
            wordDocument.AddMainDocumentPart();                      
            wordDocument.MainDocumentPart.Document = new Document();
            mainDocumentBody = new Body();
            wordDocument.MainDocumentPart.Document.Body = mainDocumentBody;
            // The style definitions come from a resource string encoded as UTF-8. Styles
            // referenced by id elsewhere in this class (Heading1 to Heading4, TableGrid, Normal)
            // resolve against this part.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(R3.Avalanche.Extensibility.Reporting.ReportingResources.OfficeStyles)))
            {
                wordDocument.MainDocumentPart.AddNewPart<StyleDefinitionsPart>().FeedData(stream);
            }
            // Numbering starts empty and is rebuilt wholesale in saveNumberingData.
            wordDocument.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();
            wordDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering = new Numbering();
        }

        /// <summary>
        /// Builds a new paragraph style and returns its generated id, e.g. AvalancheStyle1 and then
        /// AvalancheStyle2, for later use with SetStyle.
        /// </summary>
        public string CreateStyle(ParagraphStyle paragraphStyle)
        {
            // The new paragraph style is based on the given StyleId (Normal when none) and holds
            // the spacing, alignment and indentation of the given style.
            string styleId = "AvalancheStyle" + nextStyleId++;
            // Properties are built on a temporary element through the shared inline-style routine.
            // The ParagraphStyle handed to it is given only alignment, indentation and spacing, so
            // the caller's StyleId ends up in BasedOn and not as a pStyle inside the new style.
            var paragraph_properties = new ParagraphProperties();
            applyInlineStyleToParagraphProperty(paragraph_properties, new ParagraphStyle(paragraphStyle.HorizontalAlignment)
            {
                LeftIndentationInCm = paragraphStyle.LeftIndentationInCm,
                SpaceBeforeParagraph = paragraphStyle.SpaceBeforeParagraph,
                SpaceAfterParagraph = paragraphStyle.SpaceAfterParagraph
            });
            // Children are cloned because they still belong to the temporary ParagraphProperties,
            // and an attached element can't be appended to another parent.
            var style = new Style(
                new StyleName() { Val = styleId },
                new BasedOn() { Val = paragraphStyle.StyleId ?? "Normal" },
                new StyleParagraphProperties(paragraph_properties.ChildElements.Select(element => element.CloneNode(true))))
            {
                Type = StyleValues.Paragraph,
                StyleId = styleId,
                CustomStyle = true
            };
            // The style is appended to the Styles root loaded from the resource, after the styles
            // already there.
            wordDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Append(style);
            return styleId;
        }

        /// <summary>
        /// Only stores the id; it is not checked against the style part.
        /// </summary>
        public void SetStyle(string style)
        {
            currentStyle = style;
        }

        public void SetInlineStyle(ParagraphStyle style)
        {
            currentInlineStyle = style;
        }

        /// <summary>
        /// Resets both styles, so following writes get plain paragraphs; tables, lists and level
        /// justification then get no inline alignment.
        /// </summary>
        public void ClearAllStyle()
        {
            currentStyle = null;
            currentInlineStyle = null;
        }
#region ListPointer
        #region CreateListPointer 

        /// <summary>
        /// Both overloads create bullet levels. This one takes a text bullet; the picture overload
        /// passes no character, so its level text falls back to "o".
        /// </summary>
        public ListPointerObject CreateListPointerBullet(ListPointerObject parent, double hangingInCm, double relativeLeftInCm, string bulletChar)
        {
            return createListPointer(parent, ListStyle.Bullet, bulletChar, null, hangingInCm, relativeLeftInCm);
        }

        public ListPointerObject CreateListPointerBullet(ListPointerObject parent, double hangingInCm, double relativeLeftInCm, Image bulletPicture)
        {
            return createListPointer(parent, ListStyle.Bullet, null, bulletPicture, hangingInCm, relativeLeftInCm);
        }

        /// <summary>
        /// A null parent starts a new list at level 0; otherwise the pointer goes one level under
        /// the parent, in the parent's list. Example: parent (list 1, level 0) yields list 1, level
        /// 1.
        /// </summary>
        private ListPointerObject createListPointer(ListPointerObject parent, ListStyle listStyle, string bulletChar, Image bulletImage, double hangingInCM, double relativeLeftInCM)
        {
            int list_id;
            if (parent == null)
            {
                // List ids start at 1, which saveNumberingData relies on when it derives abstract
                // numbering ids starting from 0.
                list_id = nextListId++;
            }
            else
            {
                list_id = parent.ListId;
            }
            int levelIndex = parent != null ? parent.ListLevel + 1 : 0;
            ListMetadata list_metadata;
            if (metadataPerListId.ContainsKey(list_id))
            {
                list_metadata = metadataPerListId[list_id];
            }
            else
            {
                list_metadata = new ListMetadata(list_id);
                metadataPerListId[list_id] = list_metadata;
            }

            LevelMetadata level_metadata = list_metadata.GetLevelMetadata(levelIndex);
            // A level is configured only once; its first bullet, picture, hanging and offset stay
            // fixed for the whole document.
            if (level_metadata.ListPointer == null)
            {
                level_metadata.ListPointer = new ListPointerObject(list_id, levelIndex, listStyle);
                level_metadata.Image = bulletImage;
                level_metadata.BulletChar = bulletChar;
                level_metadata.HangingInCM = hangingInCM;
                level_metadata.RelativeLeftInCM = relativeLeftInCM;
            }
            else
            {
                //Same list is already defined. Try to create again with newly added relativeLeftInCM
                double newRelativeLeftInCM = level_metadata.GetCurrentAbsoluteLeftValue(metadataPerListId) - level_metadata.RelativeLeftInCM + relativeLeftInCM;
                // When the level is already taken, the result is level 0 of a fresh list, placed
                // where the requested level would sit: the taken level's absolute left, minus its
                // own relative part, plus the new relative part. Example: level 0 has (1.0,
                // hanging 0.5) and taken level 1 has 0.7. A second child with 0.3 then gives 2.2 −
                // 0.7 + 0.3 = 1.8 cm.
                return createListPointer(null, listStyle, bulletChar, bulletImage, hangingInCM, newRelativeLeftInCM);
            }
            
            // Callers keep this pointer to pass to WriteList and to use as the parent for deeper
            // levels.
            return level_metadata.ListPointer;
        }

      
        #endregion


        /// <summary>
        /// Rebuilds the whole numbering part from metadataPerListId. It first discards earlier
        /// picture images and Numbering children, so a second call does not duplicate them.
        /// </summary>
        private void saveNumberingData()
        {
            NumberingDefinitionsPart numberingPart = wordDocument.MainDocumentPart.NumberingDefinitionsPart;
            numberingPart.DeleteParts(numberingPart.ImageParts);
            Numbering numbering = numberingPart.Numbering;
            numbering.RemoveAllChildren();
            List<AbstractNum> abstractNumList = new List<AbstractNum>();
            List<NumberingInstance> numberingInstanceList = new List<NumberingInstance>();

            foreach (var listMetadataPairEntry in metadataPerListId)
            {
               
                int listId = listMetadataPairEntry.Key;
                // List ids start at 1, so list 1 maps to abstract numbering 0 and list 2 maps to
                // 1.
                int abstractNumberingId = listId - 1;
                // The instance id equals the list id, which matches the NumberingId that writeList
                // puts on each list paragraph.
                NumberingInstance numberingInstance = new NumberingInstance()
                {
                    NumberID = listId
                };
                numberingInstance.Append(
                    new AbstractNumId() {Val = abstractNumberingId}
                );
                AbstractNum abstractNum = new AbstractNum()
                {
                    AbstractNumberId = abstractNumberingId
                };
                abstractNum.Append(
                    new MultiLevelType() {Val = MultiLevelValues.HybridMultilevel}
                );

                // Each recorded level becomes one Level carrying its own index.
                foreach (var levelMetadataPair in listMetadataPairEntry.Value.ListMetadataPerLevel)
                {
                    LevelMetadata levelMetadata = levelMetadataPair.Value;
                    var levelMeta = generateListLevel(levelMetadata);
                    abstractNum.Append(levelMeta);
                }
                // Abstract numberings and instances are collected here and appended later, because
                // generateListLevel may append picture bullets to Numbering during this loop.
                // Appending afterwards puts all picture bullets first, then every abstractNum,
                // then every num, which is the order WordprocessingML requires.
                abstractNumList.Add(abstractNum);
                numberingInstanceList.Add(numberingInstance);               
            }
            foreach (var abstractNum in abstractNumList)
            {
                numbering.Append(abstractNum);
            }
            foreach (var numberingInstance in numberingInstanceList)
            {
                numbering.Append(numberingInstance);
            }
        }

        /// <summary>
        /// Builds one numbering level with, in this order: start value, format, level text, an
        /// optional picture bullet, justification, indentation and symbol font.
        /// </summary>
        private Level generateListLevel(LevelMetadata levelMetadata)
        {
            var numberFormat = convertToNumberFormatValues(levelMetadata.ListPointer.ListStyle);
            Level listLevel = new Level()
            {
                LevelIndex = levelMetadata.LevelIndex
            };
            // Every level counts from 1.
            listLevel.Append(
                new StartNumberingValue() {Val = 1}
            );
            listLevel.Append(
                new NumberingFormat() {Val = numberFormat}
            );
            if (numberFormat == NumberFormatValues.Bullet)
            {
                // The bullet text falls back to "o" when no character was given, which also covers
                // picture bullets.
                listLevel.Append(
                    new LevelText()
                    {
                        Val = !string.IsNullOrEmpty(levelMetadata.BulletChar)
                            ? levelMetadata.BulletChar
                            : "o"
                    }
                );

                // A picture bullet is registered in Numbering and referenced from this level by
                // its id.
                if (levelMetadata.Image != null)
                {
                    var picture_bullet = convertImageToNumberingPictureBullet(levelMetadata.Image);
                    listLevel.Append(
                        new LevelPictureBulletId() { Val = picture_bullet.NumberingPictureBulletId }
                    );
                }
            }
            else if (numberFormat == NumberFormatValues.Decimal)
            {
                // %n refers to the counter of level n counted from 1. Level index 0 gives "%1."
                // and index 2 gives "%3.", each showing only its own counter followed by a dot.
                listLevel.Append(
                    new LevelText()
                    {
                        Val = String.Format("%{0}.", levelMetadata.LevelIndex+1)
                    }
                );
            }
            else
            {
                throw new ArgumentException("Unknown Numbering format specified " + numberFormat.ToString());
            }

            // Uses whichever inline style is current when Close runs, so every level of every list
            // gets the same justification.
            if (currentInlineStyle != null)
            {
                listLevel.Append(new LevelJustification()
                {
                    Val = convertHorizontalAlignmentToLevelJustification( currentInlineStyle.HorizontalAlignment)
                });
            }

            PreviousParagraphProperties previousParagraphProperties = new PreviousParagraphProperties();
            // Left is the absolute position summed across lower levels; both values are written as
            // points times ten, truncated to an integer.
            double absoluteLeftValueInCm = levelMetadata.GetCurrentAbsoluteLeftValue(metadataPerListId);
             
            string left = ((int)( cmToPoint(absoluteLeftValueInCm) * 10)).ToString();
            // Hanging never drops below 250: 0.5 cm gives 14.17 pt × 10 = 141, which becomes 250,
            // while 1 cm gives 283.
            string hanging = ((int) (Math.Max(cmToPoint(levelMetadata.HangingInCM)*10,250))).ToString();
            previousParagraphProperties.Append(
                new Indentation() { Hanging = hanging, Left = left }
            );

            listLevel.Append(
                previousParagraphProperties
            );

            // Bullet levels use the Symbol font for ASCII and high-ANSI text; numbered levels keep
            // the default font, with only the hint set.
            var numberingSymbolRunProperties = new NumberingSymbolRunProperties();
            RunFonts font = new RunFonts() { Hint = FontTypeHintValues.Default};

            if (numberFormat == NumberFormatValues.Bullet)
            {
                font.Ascii = "Symbol";
                font.HighAnsi = "Symbol";
               
            }
            
            numberingSymbolRunProperties.Append(
                font
            );

            listLevel.Append(
                numberingSymbolRunProperties
            );

            return listLevel;
        }

        /// <summary>
        /// Example: 1 cm gives 28.35 pt; callers multiply by 10 or 20 for the units they write.
        /// </summary>
        private double cmToPoint(double value)
        {
            return value*POINT_PER_CM;
        }

        /// <summary>
        /// Computes the same sum as LevelMetadata.GetCurrentAbsoluteLeftValue, and also returns
        /// this level's own hanging value unchanged, without accumulating it.
        /// </summary>
        private void getCurrentAbsoluteLeftValue(LevelMetadata metadata, out double absoluteLeftValueInCM, out double absoluteHangingValueInCM)
        {
            int listId = metadata.ListPointer.ListId;
            int levelIndex = metadata.ListPointer.ListLevel;
            var listMetadata = metadataPerListId[listId];
            absoluteLeftValueInCM = metadata.RelativeLeftInCM;
            absoluteHangingValueInCM = metadata.HangingInCM;
            for (int i = levelIndex - 1; i >= 0; i--)
            {
                var levelMetadata = listMetadata.GetLevelMetadata(i);
                absoluteLeftValueInCM += levelMetadata.RelativeLeftInCM + levelMetadata.HangingInCM;
            }
        }

        /// <summary>
        /// Stores the image as a PNG part owned by the numbering part and wraps its relationship id
        /// in a VML shape, the form picture bullets take.
        /// </summary>
        private NumberingPictureBullet convertImageToNumberingPictureBullet(Image image)
        {
            var imagePart = wordDocument.MainDocumentPart.NumberingDefinitionsPart
                .AddImagePart(ImagePartType.Png);

            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Flush();
                stream.Position = 0;
                imagePart.FeedData(stream);
            }
            string relationshipId = wordDocument.MainDocumentPart.NumberingDefinitionsPart.GetIdOfPart(imagePart);

            var pict = new PictureBulletBase();
            var shape = new DocumentFormat.OpenXml.Vml.Shape();
            shape.Append(new DocumentFormat.OpenXml.Vml.ImageData() { Title = "", RelationshipId = relationshipId });
            // Width and height are written in pt using the pixel counts directly, so a 16×16 image
            // becomes 16pt by 16pt.
            shape.Style = string.Format("width:{0}pt;height:{1}pt", image.Width, image.Height);    
            pict.Append(
            shape
            );

            // Ids grow across calls and are not reset by saveNumberingData.
            NumberingPictureBullet numberingPictureBullet = new NumberingPictureBullet()
            {
                NumberingPictureBulletId = nextPictureBulletId++
            };
            numberingPictureBullet.Append(pict);
            // Appended straight to Numbering, ahead of the abstractNums that saveNumberingData
            // adds later.
            wordDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Append(numberingPictureBullet);
            return numberingPictureBullet;
        }

        /// <summary>
        /// Only Left, Center and Right are mapped; any other value throws.
        /// </summary>
        private static LevelJustificationValues convertHorizontalAlignmentToLevelJustification(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return LevelJustificationValues.Left;
                case HorizontalAlignment.Center:
                    return LevelJustificationValues.Center;
                case HorizontalAlignment.Right:
                    return LevelJustificationValues.Right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

#endregion

        /// <summary>
        /// Appends one table at the end of the body. Rows and columns come from NumberOfRow and
        /// NumberOfColumn, and RowSpecs and ColumnSpecs must hold at least that many entries.
        /// </summary>
        public void WriteTable(DocumentWriterTable tableContent)
        {
            var new_table = new Table();
            // Uses the TableGrid style and an automatic overall width; the actual widths come from
            // the grid and cell widths below.
            var table_properties = new TableProperties(
                        new TableStyle() { Val = "TableGrid" },
                        new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto }
                    );
            // Only the alignment of the current inline style applies to the table itself; its
            // spacing and indentation do not.
            if (currentInlineStyle != null)
            {
                table_properties.Append(
                    new TableJustification()
                    {
                        Val = convertHorizontalAlignmentToTableHorizontalAlignment(currentInlineStyle.HorizontalAlignment)
                    }
                );
            }
            new_table.Append(
                    table_properties);
            var table_grid = new TableGrid();
        
            // Grid widths are in twentieths of a point: a 2 cm column gives 1133.
            for (int i = 0; i < tableContent.NumberOfColumn; i++)
            {
                var width = cmToDXA(tableContent.ColumnSpecs[i].WidthInCm);
                var grid_column = new GridColumn() { Width = width.ToString() };
                table_grid.Append(grid_column);
            }
            new_table.Append(
                    table_grid);

            for (int row = 0; row < tableContent.NumberOfRow; row++)
            {
                DocumentWriterTable.RowSpec row_spec = tableContent.RowSpecs[row];
                var new_row = new TableRow();
                // Row height uses the same unit and is cast to UInt32 because TableRowHeight
                // stores an unsigned value.
                new_row.TableRowProperties = new TableRowProperties(
                        new TableRowHeight() { Val = (UInt32)cmToDXA(row_spec.HeightInCm) }
                    );

                for (int col = 0; col < tableContent.NumberOfColumn; col++)
                {
                    var col_spec = tableContent.ColumnSpecs[col];
                    var new_cell = new TableCellProperties(
                              new TableCellWidth() { Width = cmToDXA(col_spec.WidthInCm).ToString(), Type = TableWidthUnitValues.Dxa }
                          );
                    ParagraphStyle paragraph_style;
                    // Each cell yields its paragraphs and its own ParagraphStyle; currentStyle
                    // does not apply inside tables.
                    var paragraph_objects = tableContent.GetContent(col, row, out paragraph_style);
                    // WordprocessingML requires at least one paragraph in a cell, so an empty cell
                    // gets a single empty one.
                    if (paragraph_objects.Count == 0)
                    {
                        paragraph_objects = new List<ParagraphObject> { ParagraphObject.EmptyParagraphObject };
                    }

                    TableCell new_table_cell = new TableCell(
                        new_cell
                    );
                    foreach (ParagraphObject paragraphObject in paragraph_objects)
                    {
                        // Each paragraph gets a new ParagraphProperties, since one element can't
                        // be attached to two paragraphs.
                        ParagraphProperties paragraph_properties = new ParagraphProperties();
                        applyInlineStyleToParagraphProperty(paragraph_properties, paragraph_style);
                        Paragraph paragraph = getParagraphWithProperty(paragraph_properties, paragraphObject);
                        new_table_cell.Append(paragraph);
                    }
                    new_row.Append(
                        new_table_cell
                    );
                }
                new_table.Append(
                    new_row
                );
            }

            mainDocumentBody.Append(
                new_table
            );
        }

        /// <summary>
        /// Converts to twentieths of a point (dxa), truncated: 1 cm gives 28.346 × 20 = 566.
        /// </summary>
        private static int cmToDXA(float cmValue)
        {
            return (int)( cmValue * POINT_PER_CM * 20);
        }

        /// <summary>
        /// Combines the heading style id with the current inline style. When an inline style is
        /// set, the heading id replaces the inline style's StyleId on a copy.
        /// </summary>
        public void WriteHeading(HeadingStyle headingStyle, ParagraphObject headingText)
        {
            string style_id = getHeadingStyleId(headingStyle);
            ParagraphProperties paragraph_properties = getParagraphPropertyWithStyleId(style_id);
            Paragraph paragraph = getParagraphWithProperty(paragraph_properties, headingText);
            mainDocumentBody.Append(paragraph);
        }

        /// <summary>
        /// The break sits in its own paragraph, which is otherwise empty.
        /// </summary>
        public void WritePageBreak()
        {
            Run run_element = new Run(
                new Break(){ Type = BreakValues.Page}
            );
            Paragraph paragraph = new Paragraph(
                run_element
            );
            mainDocumentBody.Append(paragraph);
        }

        public void WriteNewLine()
        {
            mainDocumentBody.Append(EMPTY_PARAGRAPH);
        }

        /// <summary>
        /// Uses both currentStyle and currentInlineStyle; when both are null, the paragraph gets an
        /// empty ParagraphProperties.
        /// </summary>
        public void WriteParagraph(ParagraphObject paragraphText)
        {
            ParagraphProperties paragraph_properties = getParagraphPropertyWithStyleId(currentStyle);
            Paragraph paragraph = getParagraphWithProperty(paragraph_properties, paragraphText);
            mainDocumentBody.Append(paragraph);
        }

        /// <summary>
        /// Each argument becomes one list item paragraph at the pointer's list and level; the list
        /// definition itself is generated in Close.
        /// </summary>
        public void WriteList(ListPointerObject listPointerObject, List<ParagraphObject> listArguments)
        {
           writeList(listPointerObject, listArguments);
        }

        /// <summary>
        /// Properties go first because WordprocessingML expects pPr before the runs; a null value
        /// skips them.
        /// </summary>
        private Paragraph getParagraphWithProperty(ParagraphProperties paragraph_properties, ParagraphObject paragraphObject)
        {
            var paragraph = new Paragraph();
            if (paragraph_properties != null)
            {
                paragraph.Append(paragraph_properties);
            }
            addsParagraphObjectToParagraph(paragraph, paragraphObject);
            return paragraph;
        }

        /// <summary>
        /// Runs are appended in order. Text runs become Run elements, page-number fields become
        /// SimpleField, and any other run type throws.
        /// </summary>
        private void addsParagraphObjectToParagraph(Paragraph paragraph, ParagraphObject paragraphObject)
        {
            foreach (var paragraphRunObject in paragraphObject.Runs)
            {
                if (paragraphRunObject is ParagraphObject.TextRunObject)
                {
                    var run_element = convertTextRunObjectToRun((ParagraphObject.TextRunObject)paragraphRunObject);
                    paragraph.Append(run_element);
                }
                else if (paragraphRunObject is ParagraphObject.FieldRunObject)
                {
                    var simple_field_element = convertFieldRunObjectToSimpleField((ParagraphObject.FieldRunObject)paragraphRunObject);
                    paragraph.Append(simple_field_element);
                }
                else
                {
                    throw new ArgumentException("Unknown class ", paragraphRunObject.GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Only the PAGE field is supported; MERGEFORMAT keeps the run formatting when Word updates
        /// the field.
        /// </summary>
        private SimpleField convertFieldRunObjectToSimpleField(ParagraphObject.FieldRunObject fieldRunObject)
        {
            if (fieldRunObject.FieldType == ParagraphObject.FieldRunObject.FieldRunType.PageNumber)
            {
                RunProperties run_property = new RunProperties();
                // NoProof keeps the placeholder digit out of spelling and grammar checks.
                run_property.Append(new NoProof());
                Run run = new Run();
                run.Append(run_property);
                run.Append(new Text("1")); //Text must be default because this text will be replaced when it loaded in the Word

                SimpleField result = new SimpleField()
                {
                    Instruction = " PAGE   \\* MERGEFORMAT "
                };
                result.Append(run);

                return result;
            }
            else
            {
                throw new ArgumentException("Unknown field type " + fieldRunObject.FieldType.ToString());
            }
        }

        /// <summary>
        /// Run properties are always added, and are left empty when no flag or size is set.
        /// </summary>
        private Run convertTextRunObjectToRun(ParagraphObject.TextRunObject text_run)
        {
            RunProperties run_property = new RunProperties();
            if (isStyleFlagged(text_run.Style, ParagraphObject.TextRunObjectStyle.Bold))
            {
                run_property.Append(new Bold());
            }
            if (isStyleFlagged(text_run.Style, ParagraphObject.TextRunObjectStyle.Italic))
            {
                run_property.Append(new Italic());
            }
            if (isStyleFlagged(text_run.Style, ParagraphObject.TextRunObjectStyle.Underline))
            {
                run_property.Append(new Underline());
            }
            if (text_run.FontSize.HasValue)
            {
                // The size is written as given; w:sz counts half-points, so 24 shows as 12 pt.
                run_property.Append(new FontSize() { Val = text_run.FontSize.Value.ToString() });                
            }
            Run run = new Run();
            run.Append(run_property);
            // Null text becomes empty. Preserve keeps leading and trailing spaces that XML
            // whitespace handling would otherwise drop.
            run.Append(new Text(text_run.Text ?? "") { Space = SpaceProcessingModeValues.Preserve });                    
            return run;
        }

        /// <summary>
        /// True when every bit of one_condition is set in all; with a zero flag it is always true.
        /// </summary>
        private static bool isStyleFlagged(ParagraphObject.TextRunObjectStyle all, ParagraphObject.TextRunObjectStyle one_condition)
        {
            return (all & one_condition) == one_condition;
        }

        /// <summary>
        /// Builds an image paragraph for any MainDocumentPart without adding it anywhere, so the
        /// caller must append the returned element. The PNG part is added to the given part at
        /// once, even if the paragraph is never used.
        /// </summary>
        public static OpenXmlElement WriteImage(MainDocumentPart document, System.Drawing.Image image, string description, System.Drawing.SizeF renderSizeInCM)
        {
            var imagePart = document.AddImagePart(ImagePartType.Png);
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Flush();
                stream.Position = 0;
                imagePart.FeedData(stream);
            }
            // The relationship id links the drawing's blip to the image part.
            string relationshipId = document.GetIdOfPart(imagePart);
            var graphic_data = new A.GraphicData() { Uri = PICTURE_URI };
            var picture = generatePicture(relationshipId, description, renderSizeInCM);
            graphic_data.Append(picture);
            // Extent sets the displayed size in EMU; the id 0 and the name "Picture 1" are the
            // same for every image.
            var inline = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                        new DW.Extent() { Cx = (long)(renderSizeInCM.Width * EMU_PER_CM), Cy = (long)(renderSizeInCM.Height * EMU_PER_CM) },
                        new DW.EffectExtent()
                        {
                            LeftEdge = 0L,
                            TopEdge = 0L,
                            RightEdge = 0L,
                            BottomEdge = 0L
                        },
                        new DW.DocProperties() { Id = (UInt32Value)0U, Name = "Picture 1" },
                        new DW.NonVisualGraphicFrameDrawingProperties(
                            new A.GraphicFrameLocks() { NoChangeAspect = true }),
                            new A.Graphic(graphic_data))
            {
                DistanceFromTop = (UInt32Value)0U,
                DistanceFromBottom = (UInt32Value)0U,
                DistanceFromLeft = (UInt32Value)0U,
                DistanceFromRight = (UInt32Value)0U
            };
            Paragraph top_paragraph = new Paragraph(
                new Run(
                    new RunProperties(new NoProof()),
                    new Drawing(inline)
                    )
                );
            return top_paragraph;
        }

        /// <summary>
        /// Builds the same drawing as the static overload, but the paragraph gets the current style
        /// and inline style and is appended to the body.
        /// </summary>
        public void WriteImage(System.Drawing.Image image, string description, System.Drawing.SizeF renderSizeInCM)
        {
            var imagePart = wordDocument.MainDocumentPart.AddImagePart(ImagePartType.Png);          
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Flush();
                stream.Position = 0;
                imagePart.FeedData(stream);
            }
            string relationshipId = wordDocument.MainDocumentPart.GetIdOfPart(imagePart);
            var graphic_data = new A.GraphicData(){Uri = PICTURE_URI};
            var picture = generatePicture(relationshipId, description, renderSizeInCM);            
            graphic_data.Append(picture);
            var inline = new DW.Inline(
                        new DW.Extent() { Cx =(long)(renderSizeInCM.Width * EMU_PER_CM), Cy =(long)(renderSizeInCM.Height*EMU_PER_CM)},
                        new DW.EffectExtent()
                        {
                            LeftEdge = 0L,
                            TopEdge = 0L,
                            RightEdge = 0L,
                            BottomEdge = 0L
                        },
                        new DW.DocProperties() { Id = (UInt32Value)0U, Name = "Picture 1" },
                        new DW.NonVisualGraphicFrameDrawingProperties(
                            new A.GraphicFrameLocks() { NoChangeAspect = true }),
                            new A.Graphic(graphic_data))
            {
                DistanceFromTop = (UInt32Value)0U,
                DistanceFromBottom = (UInt32Value)0U,
                DistanceFromLeft = (UInt32Value)0U,
                DistanceFromRight = (UInt32Value)0U
            };
            ParagraphProperties paragraph_properties = getParagraphPropertyWithStyleId(currentStyle);
            Run run = new Run();
            run.Append(
                    new RunProperties(new NoProof()));
            run.Append(new Drawing(inline));
            Paragraph paragraph = new Paragraph();
            paragraph.Append(paragraph_properties);
            paragraph.Append(run);
            mainDocumentBody.AppendChild(paragraph);
        }

        /// <summary>
        /// Deletes any earlier footer parts so only the latest footer remains; the section
        /// reference to it is made in Close.
        /// </summary>
        public void WriteFooter(ParagraphObject left, ParagraphObject middle, ParagraphObject right)
        {
            Footer footer = new Footer();
            Paragraph paragraph = createParagraphForHeaderFooter("Footer", left, middle, right);
            footer.Append(paragraph);
            wordDocument.MainDocumentPart.DeleteParts(wordDocument.MainDocumentPart.FooterParts);          
            wordDocument.MainDocumentPart.AddNewPart<FooterPart>().Footer = footer;           
        }

        /// <summary>
        /// Deletes any earlier header parts so only the latest header remains; the section
        /// reference to it is made in Close.
        /// </summary>
        public void WriteHeader(ParagraphObject left, ParagraphObject middle, ParagraphObject right)
        {
            DocumentFormat.OpenXml.Wordprocessing.Header header = new Header();
            Paragraph paragraph = createParagraphForHeaderFooter("Header", left, middle, right);
            header.Append(paragraph);
            wordDocument.MainDocumentPart.DeleteParts(wordDocument.MainDocumentPart.HeaderParts);
            wordDocument.MainDocumentPart.AddNewPart<HeaderPart>().Header = header;         
        }

        /// <summary>
        /// Builds one paragraph holding up to three segments, each placed by an absolute-position
        /// tab relative to the margin, so left, centre and right text share one line.
        /// </summary>
        private Paragraph createParagraphForHeaderFooter(string paragraph_style, ParagraphObject left, ParagraphObject center,
            ParagraphObject right)
        {
            ParagraphProperties paragraph_property = new ParagraphProperties();
            Paragraph paragraph = new Paragraph();
            paragraph.Append(paragraph_property);
            addAlignedTextToParagraph(paragraph, left, AbsolutePositionTabAlignmentValues.Left);
            addAlignedTextToParagraph(paragraph, center, AbsolutePositionTabAlignmentValues.Center);
            addAlignedTextToParagraph(paragraph, right, AbsolutePositionTabAlignmentValues.Right);
           
            return paragraph;
        }

        private void addAlignedTextToParagraph(Paragraph paragraph, ParagraphObject aligned_text, AbsolutePositionTabAlignmentValues alignment)
        {
            // A null segment writes neither tab nor text.
            if (aligned_text != null)
            {
                var absolute_tab = new PositionalTab()
                {
                    Alignment = alignment,
                    RelativeTo = AbsolutePositionTabPositioningBaseValues.Margin,
                    Leader = AbsolutePositionTabLeaderCharValues.None
                };
                var run_element = new Run(absolute_tab);
                paragraph.Append(run_element);
                addsParagraphObjectToParagraph(paragraph, aligned_text);
            }
        }

        /// <summary>
        /// Must be the last call. Section properties go first so the header and footer references
        /// are present, then numbering is rebuilt, then the document is saved and the package
        /// closed.
        /// </summary>
        public void Close()
        {
            generateSectionProperty();
            saveNumberingData();
            wordDocument.MainDocumentPart.Document.Save();
            wordDocument.Close();
        }

        private void generateSectionProperty()
        {
            // Removes earlier section properties so the body ends with exactly one.
            removeAllSectionProperty();
            SectionProperties sectionProperty = new SectionProperties();

            // Every header and footer part present gets a default reference; after WriteFooter and
            // WriteHeader that is at most one of each.
            foreach (FooterPart fpart in wordDocument.MainDocumentPart.FooterParts)
            {
                var id = wordDocument.MainDocumentPart.GetIdOfPart(fpart);
                sectionProperty.Append(
                    new FooterReference()
                    {
                        Type = HeaderFooterValues.Default,
                        Id = id
                    });
            }

            foreach (HeaderPart hpart in wordDocument.MainDocumentPart.HeaderParts)
            {
                var id = wordDocument.MainDocumentPart.GetIdOfPart(hpart);
                sectionProperty.Append(
                    new HeaderReference()
                    {
                        Type = HeaderFooterValues.Default,
                        Id = id
                    });
            }

            // Appended after all content so the sectPr is the body's last child.
            mainDocumentBody.Append(
                sectionProperty
            );
        }

        private void removeAllSectionProperty()
        {
            List<SectionProperties> to_remove = new List<SectionProperties>();
            foreach (var child in mainDocumentBody.ChildElements)
            {
                if (child is SectionProperties)
                {
                    to_remove.Add((SectionProperties) child);
                }
            }
            foreach (SectionProperties section_property in to_remove)
            {
                mainDocumentBody.RemoveChild(section_property);
            }
        }

        /// <summary>
        /// Each paragraph refers to the list by NumberingId (equal to the list id) and by level; an
        /// empty argument list writes nothing.
        /// </summary>
        private void writeList(ListPointerObject listPointerObject, List<ParagraphObject> listArguments)
        {
            for (int i = 0; i < listArguments.Count; i++)
            {

                ParagraphProperties paragraphProps = new ParagraphProperties();
                paragraphProps.Append(
                    new NumberingProperties
                    {
                        NumberingLevelReference = new NumberingLevelReference() { Val = listPointerObject.ListLevel },
                        NumberingId = new NumberingId() { Val= listPointerObject.ListId }
                    }
                );

                // The inline style adds spacing, style id, justification and indentation after the
                // numbering properties.
                applyInlineStyleToParagraphProperty(paragraphProps, currentInlineStyle);
                
                Paragraph listParagraph = getParagraphWithProperty(paragraphProps, listArguments[i]);
                mainDocumentBody.Append(listParagraph);
            }
        }

        /// <summary>
        /// Number maps to decimal and Bullet to bullet; other values throw.
        /// </summary>
        private static NumberFormatValues convertToNumberFormatValues(ListStyle listStyle)
        {
            switch (listStyle)
            {
                case ListStyle.Number:
                    return NumberFormatValues.Decimal;
                case ListStyle.Bullet:
                    return NumberFormatValues.Bullet;
                default:
                    throw new ArgumentOutOfRangeException("listStyle");
            }
        }

        /// <summary>
        /// Builds the pic:pic element. Its name comes from description, its blip points at the
        /// image relationship with print compression and is stretched to fill, and its rectangle
        /// has the same EMU size as the inline extent.
        /// </summary>
        public static PIC.Picture generatePicture(string relationshipId, string description, SizeF renderSizeInCM)
        {
            var picture = new PIC.Picture();

            var nonVisualPictureProperties = new PIC.NonVisualPictureProperties();

            var nonVisualDrawingProperties = new PIC.NonVisualDrawingProperties()
            {
                Id = 0U,
                Name = description
            };

            var nonVisualPictureDrawingProperties = new PIC.NonVisualPictureDrawingProperties();

            nonVisualPictureProperties.Append(nonVisualDrawingProperties);
            nonVisualPictureProperties.Append(nonVisualPictureDrawingProperties);

            var blipFill = new PIC.BlipFill();

            var blip = new A.Blip()
            {
                Embed = relationshipId,
                CompressionState = A.BlipCompressionValues.Print
            };

            var stretch = new A.Stretch();
            var fillRectangle = new A.FillRectangle();

            stretch.Append(fillRectangle);

            blipFill.Append(blip);
            blipFill.Append(stretch);

            var shapeProperties = new PIC.ShapeProperties();
            var transform2D = new A.Transform2D();

            var offset = new A.Offset() { X = 0L, Y = 0L };
            var extents = new A.Extents()
            {
                Cx = (long) (renderSizeInCM.Width*EMU_PER_CM),
                Cy = (long) (renderSizeInCM.Height*EMU_PER_CM)
            };

            transform2D.Append(offset);
            transform2D.Append(extents);

            var presetGeometry = new A.PresetGeometry() { Preset = A.ShapeTypeValues.Rectangle };
            var adjustValueList = new A.AdjustValueList();

            presetGeometry.Append(adjustValueList);

            shapeProperties.Append(transform2D);
            shapeProperties.Append(presetGeometry);

            picture.Append(nonVisualPictureProperties);
            picture.Append(blipFill);
            picture.Append(shapeProperties);

            return picture;
        }

        /// <summary>
        /// Starts from empty properties; the overload below decides how the style id and the inline
        /// style combine.
        /// </summary>
        private ParagraphProperties getParagraphPropertyWithStyleId(string styleId)
        {
            ParagraphProperties paragraph_properties = new ParagraphProperties();
            return getParagraphPropertyWithStyleId(paragraph_properties, styleId);
        }

        /// <summary>
        /// With an inline style, a non-empty styleId overrides the StyleId on the object returned
        /// by SerializeUtils.Clone, not on currentInlineStyle itself; an empty styleId keeps the
        /// inline style's own id. Without an inline style, only the style id is added, if there is
        /// one.
        /// </summary>
        private ParagraphProperties getParagraphPropertyWithStyleId(ParagraphProperties paragraph_properties, string styleId)
        {
            var writer_style = currentInlineStyle;
            if (writer_style != null)
            {
                if (!string.IsNullOrEmpty(styleId))
                {
                    writer_style = SerializeUtils.Clone(writer_style);
                    writer_style.StyleId = styleId;
                }
                applyInlineStyleToParagraphProperty(paragraph_properties, writer_style);
            }
            else if (!string.IsNullOrEmpty(styleId))
            {
                paragraph_properties.Append(
                    new ParagraphStyleId() { Val = styleId }
                    );
            }
            return paragraph_properties;
        }

        /// <summary>
        /// A null style adds nothing. Spacing is set only when before or after has a value, while
        /// justification is always added.
        /// </summary>
        private void applyInlineStyleToParagraphProperty(ParagraphProperties paragraph_properties, ParagraphStyle writer_style)
        {
            if (writer_style != null)
            {
                bool has_space_before_or_after = false;
                var spacing_between_line = new SpacingBetweenLines();
                if (writer_style.SpaceAfterParagraph.HasValue)
                {
                    has_space_before_or_after = true;
                    // Spacing values are written as given, with no unit conversion.
                    spacing_between_line.After = writer_style.SpaceAfterParagraph.Value.ToString();
                }
                if (writer_style.SpaceBeforeParagraph.HasValue)
                {
                    has_space_before_or_after = true;
                    spacing_between_line.Before = writer_style.SpaceBeforeParagraph.Value.ToString();
                }
                if(has_space_before_or_after)
                {
                    paragraph_properties.SpacingBetweenLines = spacing_between_line;
                }

                if (!string.IsNullOrEmpty(writer_style.StyleId))
                {
                    paragraph_properties.Append(
                        new ParagraphStyleId() { Val = writer_style.StyleId }
                        );
                }
                paragraph_properties.Append(
                    new Justification()
                    {
                        Val = convertHorizontalAlignmentToJustificationValue(writer_style.HorizontalAlignment)
                    }
                );

                // Left indentation is written in points × 10, truncated: 1.5 cm gives 42.52 × 10 =
                // 425.
                if (writer_style.LeftIndentationInCm.HasValue)
                {
                    paragraph_properties.Append(
                       new Indentation() { Left = ((int)(cmToPoint(writer_style.LeftIndentationInCm.Value)*10 /*Also need to be multiplied by 10*/)).ToString() }
                    );
                }
            }
        }

        /// <summary>
        /// Maps alignment for table justification; any value other than Left, Center and Right
        /// throws.
        /// </summary>
        private static TableRowAlignmentValues convertHorizontalAlignmentToTableHorizontalAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return TableRowAlignmentValues.Left;
                case HorizontalAlignment.Center:
                    return TableRowAlignmentValues.Center;
                case HorizontalAlignment.Right:
                    return TableRowAlignmentValues.Right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps alignment for paragraph justification; any value other than Left, Center and Right
        /// throws.
        /// </summary>
        private static JustificationValues convertHorizontalAlignmentToJustificationValue(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Left:
                    return JustificationValues.Left;
                case HorizontalAlignment.Center:
                    return JustificationValues.Center;
                case HorizontalAlignment.Right:
                    return JustificationValues.Right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps the four heading levels to the style ids Heading1 to Heading4; any other value
        /// throws.
        /// </summary>
        private static string getHeadingStyleId(HeadingStyle style)
        {
            switch (style)
            {
                case HeadingStyle.Heading_One:
                    return "Heading1";
                case HeadingStyle.Heading_Two:
                    return "Heading2";
                case HeadingStyle.Heading_Three:
                    return "Heading3";
                case HeadingStyle.Heading_Four:
                    return "Heading4";
                default:
                    throw new ArgumentOutOfRangeException("style");
            }
        }
    }
}
