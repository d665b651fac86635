/*
 * Replaces a Word field placeholder with a bordered two-column table listing each whiteboard
 * snapshot of an exercise: its start time and owner name in one column and a scaled image in the
 * other. InsertContent collects the snapshots from the data provider in order of exercise time,
 * builds the table through the two getWhiteboardsTable overloads, and inserts it before the
 * paragraph enclosing the placeholder. The parameterless overload creates the bordered table with
 * a shaded header row; the other appends one data row per snapshot, writing each image into the
 * document part through Office2007DocumentWriter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OfficeDocumentGenerator;
using R3.Avalanche.Reporting;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Client.Reporting.ContentElements {
  public class WhiteboardImagesDocxContentTemplate : IDocxContentTemplate {
    /// <summary>
    /// Images are shown at 75% of their physical size at the generator's resolution.
    /// </summary>
    private const float ImageSizeFactor = 0.75f;
    /// <summary>
    /// Entries serve as header text and are also matched by string when filling data rows, so
    /// renaming one means changing the comparisons in getWhiteboardsTable too.
    /// </summary>
    private static readonly List<string> TableColumns = new List<string> { "Time", "Whiteboard" };

    /// <summary>
    ///   A MS Office document field name that identifies the whiteboard image location within an OOXML document.
    /// </summary>
    public string FieldName { get { return "Template_WhiteboardImages"; } }

    /// <summary>
    ///   Gets the description of the template content element.
    /// </summary>
    public string Description { get { return "Outputs a table containing a time column and a whiteboard image column."; } }

    /// <summary>
    ///   Inserts the content into the specified document main body.
    /// </summary>
    public void InsertContent(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, IReportDataProvider dataProvider) {
      // Keeps only whiteboard submissions, sorts by TimeInSeconds (ties keep their source order),
      // then casts to the snapshot type.
      var whiteboards = 
        dataProvider.DetailsOfExercise
        .Where(d => d.UserSubmission is WhiteboardSnapShot)
        .OrderBy(d => d.TimeInSeconds)
        .Select(d => (WhiteboardSnapShot)d.UserSubmission)
        .ToList();

      // With no snapshots the method returns before placeholder.Remove, so the placeholder text
      // stays in the document.
      if (!whiteboards.Any()) return;

      var table = getWhiteboardsTable(mainDocumentPart, dataProvider, whiteboards);
      // Find the ancestor paragraph with the most descendant elements
      var after = placeholder.Ancestors<Paragraph>().OrderByDescending(x => x.Descendants().Count()).FirstOrDefault();
      // Find the nearest parent body that contains the placeholder
      var body = placeholder.Ancestors<Body>().FirstOrDefault();
      // If the placeholder has no Body or Paragraph ancestor the table is not inserted, yet the
      // placeholder is still removed.
      if (body != null && after != null) body.InsertBefore(table, after);
      placeholder.Remove();
    }

    private static Table getWhiteboardsTable(MainDocumentPart mainDocumentPart, IReportDataProvider dataProvider, IEnumerable<WhiteboardSnapShot> whiteboards) {
      var table = getWhiteboardsTable();

      var whiteboardImageGenerator = dataProvider.WhiteboardImageGenerator;
      foreach (var whiteboard in whiteboards) {
        var image = whiteboardImageGenerator.GetImageFromSnapShot(whiteboard, WhiteboardConstants.WhiteboardBitmapDimensionsForReporting);
        // Converts the generator's dots per inch to dots per centimetre so pixel sizes become
        // centimetres.
        float dpc = GraphicsUtils.DotsPerCmFromDpi(whiteboardImageGenerator.DotsPerInch);
        // For example, with 40 dots per cm an 800 by 600 image is 20 by 15 cm, scaled by 0.75 to
        // 15 by 11.25 cm.
        SizeF size = new SizeF((image.Size.Width / dpc) * ImageSizeFactor, (image.Size.Height / dpc) * ImageSizeFactor);
        // The image is written into the document part once per snapshot, before its row is built.
        var imageElement = Office2007DocumentWriter.WriteImage(mainDocumentPart, image, "Whiteboard Snapshot", size);
        
        //Create the data row
        var row = new TableRow();
        var cells = new List<TableCell>();
        //Create the table cell for each column
        foreach (string column in TableColumns) {
          var elements = new List<OpenXmlElement>();
          var cell = new TableCell();
          // Formats hours, minutes and seconds of the start time with escaped colons, e.g. 1:02:03
          // becomes "01:02:03", followed by the owner's display name; any days component is not
          // shown.
          if (column == "Time") {
            string user = dataProvider.GetDisplayNameForUser(whiteboard.State.OwnerLogin);
            elements.Add(new Paragraph(new Run(new Text(whiteboard.StartTime.ToString(@"hh\:mm\:ss") + " " + user))));
          }
          if (column == "Whiteboard") {
            elements.Add(imageElement);
          }
          cell.Append(elements);
          cells.Add(cell);
        }
        row.Append(cells);
        table.AppendChild(row);
      }
      
      return table;
    }

    /// <summary>
    /// Builds the empty table with borders and a header row; data rows are appended afterwards by
    /// the other overload.
    /// </summary>
    private static Table getWhiteboardsTable() {
      //Necessary for putting the whole table into the placeholder
      var table = new Table();
      // All six borders are single lines of size 6, which OOXML measures in eighths of a point,
      // giving 0.75 pt.
      var tableprops = new TableProperties(new OpenXmlElement[] {
        new TableBorders(new OpenXmlElement[] {
          new TopBorder { Val = BorderValues.Single, Size = 6U },
          new BottomBorder { Val = BorderValues.Single, Size = 6U },
          new LeftBorder { Val = BorderValues.Single, Size = 6U },
          new RightBorder { Val = BorderValues.Single, Size = 6U },
          new InsideHorizontalBorder { Val = BorderValues.Single, Size = 6U },
          new InsideVerticalBorder { Val = BorderValues.Single, Size = 6U },
        })
      });

      table.AppendChild(tableprops);

      var row = new TableRow();

      foreach (string column in TableColumns) {
        var cellprops = new TableCellProperties(new OpenXmlElement[] {
          new TableCellWidth { Type = TableWidthUnitValues.Auto}
        });

        // Light grey fill with a clear pattern, so the cell shows as solid grey.
        var shading = new Shading() { Fill = "EEEEEE", Val = ShadingPatternValues.Clear };
        cellprops.AppendChild(shading);
        //Build the individual data label cell
        var cell = new TableCell(
          new Paragraph(
            new Run(
              new Text(column))),
          cellprops);
        row.AppendChild(cell);
      }
      table.AppendChild(row);
      return table;
    }
  }
}
