using System;
using System.Drawing;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// One entry of the designer's palette: the template it adds, how it is shown and for which
    /// scenario types it is offered. Subclasses fill the values in their constructors.
    /// </summary>
    public class PaletteItemModel : IPaletteItemModel
    {
        public PaletteItemModel()
        {
            ShowName = true;
        }

        public string TemplateName { get; set; }

        public Image TemplateIcon { get; set; }

        public bool ShowName { get; set; }

        public string PopupTitle { get; set; }

        public string PopupDescription { get; set; }

        public double PalettePriority { get; set; }

        public Func<ScenarioType, bool> SupportsScenarioType { get; set; }

        public ITimelineItemTemplate ItemTemplate { get; set; }
    }
}
