/*
 * Builds a two-column Word table of the exercise timeline: the time goes in the left cell and the
 * event, action or feedback in the right cell. The constructor sets generateDetailsTable as the
 * field's Template. That method starts the table with createTable, then walks the provider's
 * detail rows in order. For each row it picks one branch: scenario inject, user submission,
 * reviewer comment, simulation warning or extension entry. Each branch builds paragraphs with the
 * to*Paragraph helpers and appends at most one row through addBasicRow, addSingleItemRow,
 * addMultiItemsRow or an inline TableRow. Rows with nothing to show are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Controls;
using R3.Avalanche.Reporting;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;
using R3.Avalanche.Utils;
using Color = System.Windows.Media.Color;
using WordColor = DocumentFormat.OpenXml.Wordprocessing.Color;

namespace R3.Avalanche.Extensibility.Reporting.ContentElements
{
    public class ExerciseDetailsTableDocxTemplateField : TemplateField
    {
        /// <summary>
        /// Passed as indentationLevel to the row helpers. With the value 1, addSingleItemRow sets a
        /// left cell margin of 142+1*400 = 542 twips, and addMultiItemsRow indents each paragraph
        /// by 400.
        /// </summary>
        private int FEEDBACK_INDENT = 1; // Indent participant and reviewer feedback by "1" since they originated from participants and reviewers
        /// <summary>
        /// RGB 46,116,181 is hex 2E74B5, the same colour as the table borders drawn in createTable.
        /// </summary>
        private static readonly Color DEFAULT_CAPTION_COLOR = Color.FromRgb(46, 116, 181);
        private static readonly Color DEFAULT_DESCRIPTION_COLOR = Color.FromRgb(0, 0, 0);
        /// <summary>
        /// Acts as a "no background" marker: the row helpers add cell shading only when the
        /// background differs from Transparent.
        /// </summary>
        private static readonly Color DEFAULT_BACKGROUND_COLOR = Colors.Transparent;

        /// <summary>
        /// Only sets metadata and the generator delegate; no table is built until Template is
        /// invoked with a field, data provider and document builder.
        /// </summary>
        public ExerciseDetailsTableDocxTemplateField()
        {
            FieldName = "ExerciseDetailsTable";
            Description = "Inserts a table outlining the time-based events of the exercise, including scenario injects, participant actions, whiteboards, and reviewer feedback";
            Template = generateDetailsTable;
        }

        /// <summary>
        /// Each get*ParagraphProperties call returns a new element. An Open XML element can belong
        /// to only one parent, so one shared instance could not be placed in several paragraphs.
        /// This one refers to numbering instance 1 at level 0.
        /// </summary>
        private ParagraphProperties getBulletParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId { Val="ListParagraph" },
                new NumberingProperties(new NumberingLevelReference {Val = 0}, new NumberingId {Val = 1}),
                new SpacingBetweenLines { Before = "0", After = "0" }
            );
        }

        /// <summary>
        /// Normal style with zero space before and after, used for each line of a multi-item cell.
        /// </summary>
        private ParagraphProperties getDescriptionParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId {Val = "Normal"},
                new SpacingBetweenLines { Before = "0", After = "0" }
            );
        } 
        
        /// <summary>
        /// Zero-spacing CompactParagraph style, used for the single details paragraph of basic and
        /// single-item rows.
        /// </summary>
        private ParagraphProperties getCompactParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId {Val = "CompactParagraph"},
                new SpacingBetweenLines { Before = "0", After = "0" }
            );
        } 

        /// <summary>
        /// TitleParagraph style with the same zero spacing as the other helpers.
        /// </summary>
        private ParagraphProperties getTitleParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId {Val = "TitleParagraph"},
                new SpacingBetweenLines { Before = "0", After = "0" },
                new Bold()
            );
        } 

        /// <summary>
        /// Style for the coloured caption line that heads each details cell.
        /// </summary>
        private ParagraphProperties getItemCaptionParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId { Val = "ItemCaption" },
                new SpacingBetweenLines { Before = "0", After = "0" }
            );
        }

        /// <summary>
        /// Style for the left-hand time cell of every data row.
        /// </summary>
        private ParagraphProperties getItemTimeParagraphProperties()
        {
            return new ParagraphProperties(
                new ParagraphStyleId { Val = "ItemTime" },
                new SpacingBetweenLines { Before = "0", After = "0" }
            );
        }

        /// <summary>
        /// Simplest row: time on the left and one compact details paragraph in the default black on
        /// the right, with no caption, shading or indent. It is used for the resume-after-pause
        /// warnings.
        /// </summary>
        private void addBasicRow(Table table, string timeText, string detailsText)
        {
            table.AppendChild(new TableRow(
                createDefaultRowProperties(),
                new TableCell(toTimeParagraph(timeText)),
                new TableCell(toItemDetailsParagraph(detailsText))
            ));
        }

        /// <summary>
        /// Default-colour overload. The transparent background means the details cell gets no
        /// shading.
        /// </summary>
        private void addSingleItemRow(Table table, string timeText, string itemCaption, string itemDetails, int indentationLevel = 0)
        {
            addSingleItemRow(table, timeText, itemCaption, itemDetails, DEFAULT_CAPTION_COLOR, DEFAULT_DESCRIPTION_COLOR, DEFAULT_BACKGROUND_COLOR, indentationLevel);
        }

        /// <summary>
        /// The right cell holds a caption paragraph followed by one details paragraph; the text is
        /// not split on line breaks. Cell properties are built on demand: shading is added first
        /// when the background is not transparent, then a left margin is added when
        /// indentationLevel is positive. The margin is 142 twips plus 400 per level, so level 2
        /// gives 942. The short cast keeps levels up to 81 in range.
        /// </summary>
        private void addSingleItemRow(Table table, string timeText, string itemCaption, string itemDetails, Color captionColor, Color detailsColor, Color backgroundColor, int indentationLevel = 0)
        {
            var timeCell = new TableCell(toTimeParagraph(timeText));

            var itemCell = new TableCell();
            if (backgroundColor != Colors.Transparent)
            {
                // Clear shading pattern with a hex fill paints the whole cell background. The
                // TableCellProperties element must be the cell's first child, so it is appended
                // before any paragraph.
                itemCell.AppendChild(new TableCellProperties(new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = WpfUtils.ToHexString(backgroundColor) }));
            }
            if (indentationLevel > 0)
            {
                // Reuses the properties element created for shading, if there is one, so shading
                // and margin share one TableCellProperties.
                var cellProperties = itemCell.GetFirstChild<TableCellProperties>() ?? itemCell.AppendChild(new TableCellProperties());
                cellProperties.AppendChild(new TableCellMargin(new TableCellLeftMargin(){Width = (short)(142+indentationLevel*400), Type = TableWidthValues.Dxa}));
            }
            itemCell.Append(
                toItemCaptionParagraph(itemCaption, captionColor),
                toItemDetailsParagraph(itemDetails, detailsColor)
            );

            table.AppendChild(new TableRow(
                createDefaultRowProperties(),
                timeCell,
                itemCell
            ));
        }


        /// <summary>
        /// Builds a caption in the default caption colour followed by one Normal-style paragraph
        /// per string. Unlike addSingleItemRow, indentation is applied to each paragraph rather
        /// than to the cell margin, so level 1 indents the caption and every line by 400 twips.
        /// </summary>
        private void addMultiItemsRow(Table table, string timeText, string itemsCaption, IEnumerable<string> itemsDetails, Color backgroundColor, int indentationLevel = 0)
        {
            var detailsCell = new List<OpenXmlElement>();
            detailsCell.Add(toItemCaptionParagraph(itemsCaption));
            detailsCell.AddRange(toItemDetailsParagraphs(itemsDetails));
            if(indentationLevel > 0)
            {
                foreach (var paragraph in detailsCell.OfType<Paragraph>())
                {
                    // ParagraphProperties is present on every paragraph here, because both
                    // toItemCaptionParagraph and toItemDetailsParagraphs always create one.
                    paragraph.ParagraphProperties.Indentation = createIndentation(indentationLevel);
                }
            }

            // Shading is appended before the paragraphs so the cell properties stay first in the
            // cell, as the Word schema requires.
            var newCell = new TableCell();
            if (backgroundColor != Colors.Transparent)
            {
                newCell.AppendChild(new TableCellProperties(new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = WpfUtils.ToHexString(backgroundColor) }));
            }
            newCell.Append(detailsCell);

            table.AppendChild(new TableRow(
                createDefaultRowProperties(),
                new TableCell(toTimeParagraph(timeText)),
                newCell
            ));
        }

        /// <summary>
        /// Left indent is in twentieths of a point at 400 per level: level 1 gives "400", level 3
        /// gives "1200".
        /// </summary>
        private static Indentation createIndentation(int indentationLevel)
        {
            return new Indentation(){Left = (400*indentationLevel).ToString()};
        }

        /// <summary>
        /// CantSplit keeps a row from breaking across a page. A new instance is built per row,
        /// since elements cannot be shared.
        /// </summary>
        private TableRowProperties createDefaultRowProperties()
        {
            return new TableRowProperties(
                new CantSplit()
            );
        }

        /// <summary>
        /// One bulleted paragraph per string. ToList builds the paragraphs once, so enumerating the
        /// result again does not create new elements.
        /// </summary>
        private IEnumerable<Paragraph> toBulletParagraphs(IEnumerable<string> detailsItems)
        {
            return detailsItems.Select(detailsItem => 
                new Paragraph(
                    getBulletParagraphProperties(),
                    new Run(new Text(detailsItem))
                )
            ).ToList();
        }

        /// <summary>
        /// One Normal-style paragraph per string, with no run colour or size, so the text takes its
        /// look from the style.
        /// </summary>
        private IEnumerable<Paragraph> toItemDetailsParagraphs(IEnumerable<string> detailsItems)
        {
          return detailsItems.Select(detailsItem =>
            new Paragraph(
              getDescriptionParagraphProperties(),
              new Run(new Text(detailsItem))
            )
          ).ToList();
        }

        /// <summary>
        /// Caption in the default blue.
        /// </summary>
        private Paragraph toItemCaptionParagraph(string paragraphText)
        {
            return toItemCaptionParagraph(paragraphText, DEFAULT_CAPTION_COLOR);
        }

        /// <summary>
        /// FontSize is in half-points, so "20" gives 10 pt text. The WPF colour is written as a hex
        /// string on the run.
        /// </summary>
        private Paragraph toItemCaptionParagraph(string paragraphText, Color textColor)
        {
            return new Paragraph(
                getItemCaptionParagraphProperties(),
                new Run(
                    new RunProperties(new WordColor { Val = WpfUtils.ToHexString(textColor) }, new FontSize { Val = "20" }),
                    new Text(paragraphText)
                )
            );
        }

        /// <summary>
        /// Details text in the default black.
        /// </summary>
        private Paragraph toItemDetailsParagraph(string paragraphText)
        {
            return toItemDetailsParagraph(paragraphText, DEFAULT_DESCRIPTION_COLOR);
        }

        /// <summary>
        /// No font size is set, so the size comes from the CompactParagraph style; only the colour
        /// is forced.
        /// </summary>
        private Paragraph toItemDetailsParagraph(string paragraphText, Color textColor)
        {
            return new Paragraph(
                getCompactParagraphProperties(),
                new Run(
                    new RunProperties(new WordColor { Val = WpfUtils.ToHexString(textColor) }),
                    new Text(paragraphText)
                )
            );
        }

        /// <summary>
        /// Time text at 10 pt (20 half-points) in the ItemTime style, with no explicit colour.
        /// </summary>
        private Paragraph toTimeParagraph(string paragraphText)
        {
            return new Paragraph(
                getItemTimeParagraphProperties(),
                new Run(
                    new RunProperties(new FontSize { Val = "20" }),
                    new Text(paragraphText)
                )
            );
        }

        /// <summary>
        /// Normalises CRLF to LF and then splits on LF. The result is never empty: "" gives one
        /// empty string, "a\r\nb" gives ["a","b"], and a trailing newline adds an empty last item.
        /// A lone "\r" is not treated as a break.
        /// </summary>
        private List<string> splitMultilineTextToMultiParagraph(string textWithLineFeeds)
        {
            return textWithLineFeeds.Replace("\r\n", "\n").Split('\n').ToList();
        }

        /// <summary>
        /// The field and documentBuilder arguments are used only for the snapshot image branch. The
        /// role assignments, role list and image generator are read from the provider once, before
        /// the loop, and reused for every row.
        /// </summary>
        private OpenXmlElement generateDetailsTable(ITemplateField field, IReportDataProvider provider, IDocumentBuilder documentBuilder)
        {
            var exerciseTable = createTable("Time", "Event / Action / Feedback");

            var roleAssignments = provider.RoleAssignments;
            var rolesInvolved = provider.RolesInvolved;
            var whiteboardImageGenerator = provider.WhiteboardImageGenerator;

            // Rows are emitted in the order the provider returns them, each source row yielding at
            // most one table row.
            for (var index = 0; index < provider.DetailsOfExercise.Count(); index++)
            {
                var row = provider.DetailsOfExercise.ElementAt(index);
                // The int cast drops fractional seconds, so 125.7 becomes 125 before formatting.
                var timeText = TimeUtils.SessionTimeToString(TimeSpan.FromSeconds((int)row.TimeInSeconds));

                if (row.ScenarioEvent != null)
                {
                    var scenarioEvent = row.ScenarioEvent;

                  var recipientString = provider.GetRecipientDescription(scenarioEvent.Target, true);
                  string eventPrefixDetails;

                  // A missing synopsis becomes "", which splits into one empty string, so the
                  // inject row is still added with a blank line under its caption.
                  var detailsStrings = splitMultilineTextToMultiParagraph(scenarioEvent.LongSynopsis ?? "");

                  // Discussion injects get their own caption. Every other event type uses its
                  // short description followed by "inject presented to".
                  if (scenarioEvent.EventType == ScenarioEventType.Discussion)
                  {
                    eventPrefixDetails = $"Discussion points for {recipientString}:";
                  }
                  else
                  {
                    eventPrefixDetails = $"{ScenarioUtils.EventTypeToShortDescription(scenarioEvent.EventType)} inject presented to {recipientString}:";
                  }

                  if (detailsStrings != null && detailsStrings.Any())
                  {
                    // Scenario injects are the only rows shaded with this light blue, and they are
                    // never indented.
                    addMultiItemsRow(exerciseTable, timeText, eventPrefixDetails, detailsStrings, Color.FromRgb(186, 200, 224));
                  }

                }
                else if(row.UserSubmission != null)
                {
                    var userSubmission = row.UserSubmission;
                    // Each submission is type-tested in the order of the if chain below, and the
                    // first matching branch handles it.
                    var whiteboardSubmission = userSubmission as WhiteboardSubmission;
                    var whiteboardSheetFromTemplate = userSubmission as WhiteboardSnapShot;

                    string submissionCaption = null;
                    string submissionNotes = "";
                    string submissionUsername  = "";

                    var visualCommSubmission = userSubmission as MarkingObservationSubmission;
                    var appInteractionSubmission = userSubmission as AppInteraction;
                    var phoneCallSubmission = userSubmission as UserPhoneCallAction;
                    var notesSubmission = userSubmission as ActionsAndNotesSubmission;

                    // Text whiteboard: the owner is shown by main role and the board number by
                    // BoardOrder. Each line of content becomes its own paragraph, with no shading
                    // or indent.
                    if (whiteboardSubmission != null)
                    {
                        var whiteboardState = whiteboardSubmission.WhiteboardState;
                        var whiteboardOwner = roleAssignments.GetMainRoleForPerson(whiteboardState.WhiteboardKey.OwnerLogin);
                        var whiteboardPosition = whiteboardState.BoardOrder;

                        var exposureCaption = $"The following was on {whiteboardOwner}'s whiteboard (#{whiteboardPosition}):";

                        var detailsStrings = splitMultilineTextToMultiParagraph(whiteboardState.ContentText);
                        if (detailsStrings != null && detailsStrings.Any())
                        {
                            addMultiItemsRow(exerciseTable, timeText, exposureCaption, detailsStrings, Colors.Transparent, 0);
                        }
                    }
                    else if (whiteboardSheetFromTemplate != null)
                    {
                        // Snapshot whiteboard: rendered as an image instead of text. The
                        // generator's DPI is converted to dots per centimetre to size the picture.
                        float dotsPerCm = GraphicsUtils.DotsPerCmFromDpi(whiteboardImageGenerator.DotsPerInch);
                        var whiteboardState = whiteboardSheetFromTemplate.State;

                        // A snapshot without state adds no row.
                        if (whiteboardState != null)
                        {
                            string ownerLogin = whiteboardState.WhiteboardKey.OwnerLogin;
                            // The owner name is found through the role id and the involved-roles
                            // list, unlike the text whiteboard branch, which uses
                            // GetMainRoleForPerson.
                            var ownerGuid = roleAssignments.GetRoleIdForPerson(ownerLogin, rolesInvolved);
                            var whiteboardOwner = rolesInvolved.GetRoleDisplayText(ownerGuid);
                            var whiteboardPosition = whiteboardState.BoardOrder;
                            var exposurePrefix = $"The following was on {whiteboardOwner}'s whiteboard (#{whiteboardPosition}):";

                            // The bitmap is rendered at the fixed reporting dimensions and scaled
                            // by 0.75 for its printed size. The document builder returns the
                            // element that is placed in the cell after the caption.
                            var bitmap = whiteboardImageGenerator.GetImageFromSnapShot(whiteboardSheetFromTemplate, WhiteboardConstants.WhiteboardBitmapDimensionsForReporting);
                            var sizeForRendering = GraphicsUtils.ApplyScaleToSizeF(bitmap.Size, dotsPerCm, 0.75f);
                            var docxImage = documentBuilder.AddImageToDocument(bitmap, sizeForRendering);

                            exerciseTable.AppendChild(
                                new TableRow(
                                    createDefaultRowProperties(),
                                    new TableCell(toTimeParagraph(timeText)),
                                    new TableCell(toItemCaptionParagraph(exposurePrefix), docxImage)
                                )
                            );
                        }
                    }
                    else if ((visualCommSubmission = userSubmission as MarkingObservationSubmission) != null)
                    {
                        // Captions hold a {0} placeholder that is filled with the submitter's name
                        // and role after the chain.
                        submissionCaption = "Observation submitted by {0}:";
                        submissionNotes = visualCommSubmission.Notes;
                        submissionUsername = visualCommSubmission.Username;
                    }
                    else if ((appInteractionSubmission = userSubmission as AppInteraction) != null)
                    {
                        submissionCaption = "Simulated application interaction by {0}:";
                        submissionNotes = appInteractionSubmission.LongCaption;
                        submissionUsername = appInteractionSubmission.Username;
                    }
                    else if ((phoneCallSubmission = userSubmission as UserPhoneCallAction) != null)
                    {
                        submissionCaption = "Phone call action by {0}:";
                        submissionNotes = phoneCallSubmission.Synopsis;
                        submissionUsername = phoneCallSubmission.Username;
                    }
                    else if ((notesSubmission = userSubmission as ActionsAndNotesSubmission) != null)
                    {
                        submissionCaption = "Notes submitted by {0}:";
                        submissionNotes = notesSubmission.Notes;
                        submissionUsername = notesSubmission.Username;
                    }
                    else
                    {
                        // An unrecognised submission type leaves the notes empty, so no row is
                        // added for it.
                        Devel.DebuggerBreak();
                    }

                    // Only branches that set non-empty notes reach here with content. The
                    // whiteboard branches leave the notes as "", so they add no second row.
                    if (!string.IsNullOrEmpty(submissionNotes))
                    {
                        if (!string.IsNullOrEmpty(submissionUsername))
                        {
                            var fullNameWithRole = getUserFullNameAndRole(provider, roleAssignments, rolesInvolved, submissionUsername);
                            // For example, "Notes submitted by {0}:" becomes "Notes submitted by
                            // <full name> (<role title>):". When the caption is null, the fallback
                            // "Submitted by …" is used.
                            submissionCaption = submissionCaption != null ? string.Format(submissionCaption, fullNameWithRole) : $"Submitted by {fullNameWithRole}";
                        }

                        // Notes go in as a single-element array, so embedded line breaks are not
                        // split into separate paragraphs. The row is indented by FEEDBACK_INDENT
                        // with no shading.
                        addMultiItemsRow(exerciseTable, timeText, submissionCaption, new [] {submissionNotes}, Colors.Transparent, FEEDBACK_INDENT);
                    }
                }
                else
                {
                    // Rows that are neither an inject nor a submission: a reviewer comment, then a
                    // warning, then an extension entry.
                    var sessionMarkingComment = row.SessionMarkingComment;
                    if (sessionMarkingComment != null)
                    {
                        var comment = sessionMarkingComment.Comment ?? string.Empty;

                        // Observation comments get a dark blue caption on a pale blue background.
                        // The continue skips the warning and extension checks for this row.
                        if (sessionMarkingComment.CommentType == CommentType.Observation)
                        {
                            addSingleItemRow(exerciseTable, timeText, 
                                "Observation noted by reviewer: ", comment,
                                Colors.DarkBlue, DEFAULT_DESCRIPTION_COLOR, Color.FromRgb(240, 245, 255),
                                FEEDBACK_INDENT);
                            continue;
                        }
                        // Ideas comments use the default colours. Comments of any other type fall
                        // through to the warning and extension checks.
                        if (sessionMarkingComment.CommentType == CommentType.Ideas)
                        {
                            addSingleItemRow(exerciseTable, timeText,
                                "Ideas noted by reviewer: ", comment,
                                FEEDBACK_INDENT);
                            continue;
                        }
                    }

                    if (row.SimulationWarning != null)
                    {
                        var warning = row.SimulationWarning;
                        // Both normal and premature endings produce the same "End of exercise"
                        // row. The total duration is taken from the row's own time.
                        if (isSessionEndedWarning(warning.WarningType))
                        {
                            var totalDuration = TimeUtils.TimeSpanToReadableString(TimeSpan.FromSeconds(row.TimeInSeconds), true);
                            addSingleItemRow(exerciseTable, timeText,
                                $"End of exercise", $"The exercise ran for a total of {totalDuration}.",
                                Colors.DarkRed, DEFAULT_DESCRIPTION_COLOR, DEFAULT_BACKGROUND_COLOR);
                        }
                        else if (warning.WarningType == SimulationWarningType.SessionResumeAfterPause)
                        {
                            var additionalInfo = warning.WarningAdditionalInfo;
                            // Only pauses of 60 seconds or more are reported: "45" is skipped and
                            // "90" adds a row. A value double.Parse cannot read raises a
                            // FormatException, which leaves this method.
                            if (additionalInfo != null && additionalInfo.ContainsKey("DurationInSecs") && double.Parse(additionalInfo["DurationInSecs"]) >= 60)
                            {
                                addBasicRow(exerciseTable, timeText, warning.Synopsis);
                            }
                        }
                    }
                    else if (row.ExtensionEntry != null)
                    {
                        var extensionEntry = row.ExtensionEntry;
                        // Extension entries supply all their own text, colours, background and
                        // indent level.
                        addSingleItemRow(exerciseTable, timeText, extensionEntry.EntryTitle, extensionEntry.EntryDetails, extensionEntry.CaptionColor, extensionEntry.DetailsColor, extensionEntry.BackgroundColor, extensionEntry.IndentLevel);
                    }
                }
            }

            return exerciseTable;
        }

        /// <summary>
        /// Groups the two session-end warning types; every other type returns false.
        /// </summary>
        private static bool isSessionEndedWarning(SimulationWarningType type)
        {
            switch (type)
            {
                case SimulationWarningType.SessionEndedNormally:
                case SimulationWarningType.SessionEndedPrematurely:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the role title in parentheses only when it is non-empty; otherwise the result is
        /// just the display name.
        /// </summary>
        private static string getUserFullNameAndRole(IReportDataProvider provider, IRoleAssignments roleAssignments, IRoleList rolesInvolved, string submittedByLogin)
        {
            var roleForPerson = roleAssignments.GetRoleForPerson(submittedByLogin, rolesInvolved);
            var fullName = provider.GetDisplayNameForUser(submittedByLogin);

            var roleTitle = roleForPerson.Title;
            return !string.IsNullOrEmpty(roleTitle) ? $"{fullName} ({roleTitle})" : fullName;
        }

        /// <summary>
        /// Returns false for screenshot, monitoring, audio recording, audio bookmark and whiteboard
        /// recording submissions. It returns true for every other submission, including null, since
        /// "is" is false for null.
        /// </summary>
        public static bool ShouldIncludeSubmissionInReport(IUserSubmission submission)
        {
            return !(submission is ScreenshotSubmission ||
                     submission is UserMonitoringSubmissionBase ||
                     submission is AudioConferenceRecordingSubmission ||
                     submission is AudioBookmarkSubmission || 
                     submission is WhiteboardRecordingSubmission);
        }

        /// <summary>
        /// Creates an auto-width table with single borders of size 4 (eighths of a point) in 2E74B5
        /// with a theme shade. Cell margins are 56 twips top and bottom and 142 left and right.
        /// Each header string gets one shaded header cell.
        /// </summary>
        public static Table createTable(params string[] columnHeaderText)
        {
            Table table = new Table();

            TableProperties tableProperties = new TableProperties(
                new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto },
                new TableBorders(
                    new TopBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U },
                    new LeftBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U },
                    new BottomBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U },
                    new RightBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U },
                    new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U },
                    new InsideVerticalBorder() { Val = BorderValues.Single, Color = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF", Size = 4U, Space = 0U }),
                new TableCellMarginDefault(
                    new TopMargin() { Width = "56", Type = TableWidthUnitValues.Dxa },
                    new TableCellLeftMargin() { Width = (Int16Value)142, Type = TableWidthValues.Dxa },
                    new BottomMargin() { Width = "56", Type = TableWidthUnitValues.Dxa },
                    new TableCellRightMargin() { Width = (Int16Value)142, Type = TableWidthValues.Dxa }),
                new TableLook() 
                {
                    Val = "04A0",
                    FirstRow = true,
                    LastRow = false,
                    FirstColumn = true,
                    LastColumn = false,
                    NoHorizontalBand = false,
                    NoVerticalBand = true
                }
                );

            // The grid always has two columns, 1075 and 8501 twips, adding up to 9576 twips (6.65
            // inches), whatever number of headers is passed.
            TableGrid tableGrid = new TableGrid(
                new GridColumn() { Width = "1075" },
                new GridColumn() { Width = "8501" }
            );

            table.Append(
              tableProperties,
              tableGrid);

            // The header row also uses CantSplit.
            var tableRow = new TableRow(new TableRowProperties(new CantSplit()));
            for (int i = 0; i < columnHeaderText.Length; i++)
            {
                // Header cells use a dark blue fill with bold white text. The same bold and colour
                // are set on both the paragraph mark and the run, so the mark matches the text.
                var headerCell = new TableCell(
                    new TableCellProperties(
                        new TableCellWidth() { Width = "0", Type = TableWidthUnitValues.Auto },
                        new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "3E5C8E" }),
                    new Paragraph(
                        new ParagraphProperties(
                            new SpacingBetweenLines() { After = "0" },
                            new ParagraphMarkRunProperties(
                                new Bold(),
                                new WordColor { Val="FFFFFF", ThemeColor = ThemeColorValues.Background1 }
                            )
                        ),
                        new Run(
                            new RunProperties(
                                new Bold(),
                                new WordColor { Val="FFFFFF", ThemeColor = ThemeColorValues.Background1 }
                            ),
                            new Text(columnHeaderText[i])
                        )
                    )
                );
                tableRow.AppendChild(headerCell);
            }

            table.Append(tableRow);

            return table;
        }
    }
}
