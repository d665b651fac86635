/*
 * Holds one report entry: a session time, title, details, style name and indent level, plus
 * caption, details and background colors that start as a fixed blue, black and transparent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;
using IGuiEditableItem = R3.Avalanche.Types.IGuiEditableItem;

namespace R3.Avalanche.Client.Modules {
  public class ExtensionReportEntry {
    /// <summary>
    /// These defaults only seed the color properties below; setting a property on one entry leaves
    /// the defaults and other entries unchanged.
    /// </summary>
    private static readonly Color DEFAULT_CAPTION_COLOR = Color.FromRgb(46, 116, 181);
    private static readonly Color DEFAULT_DESCRIPTION_COLOR = Color.FromRgb(0, 0, 0);
    private static readonly Color DEFAULT_BACKGROUND_COLOR = Colors.Transparent;

    public TimeSpan SessionTime { get; set; }
    public string EntryTitle { get; set; }
    public string EntryDetails { get; set; }
    public string EntryStyle { get; set; }

    /// <summary>
    /// How many tabs per nesting level? First 2 are defined by EntryTitle and EntryDetails.
    /// </summary>
    public int IndentLevel { set; get; }

    public Color CaptionColor { get; set; } = DEFAULT_CAPTION_COLOR;
    public Color DetailsColor { get; set; } = DEFAULT_DESCRIPTION_COLOR;
    public Color BackgroundColor { get; set; } = DEFAULT_BACKGROUND_COLOR;

  }
}
