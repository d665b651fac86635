/*
 * Declares the settable data behind a palette entry: display name and icon, whether the name
 * shows, popup title and description, an ordering priority, a scenario-type test and an
 * ITimelineItemTemplate.
 */
using System;
using System.Drawing;

namespace R3.Avalanche.Types
{
    public interface IPaletteItemModel
    {
        string TemplateName
        {
            get;
            set;
        }

        Image TemplateIcon
        {
            get;
            set;
        }

        bool ShowName
        {
            get;
            set;
        }

        string PopupTitle
        {
            get;
            set;
        }

        string PopupDescription
        {
            get;
            set;
        }

        /// <summary>
        /// A double, so entries can be ranked with fractional values between whole numbers.
        /// </summary>
        double PalettePriority
        {
            get;
            set;
        }

        /// <summary>
        /// A predicate rather than a flag, so each entry can decide per ScenarioType whether it
        /// applies.
        /// </summary>
        Func<ScenarioType, bool> SupportsScenarioType
        {
            get;
            set;
        }

        ITimelineItemTemplate ItemTemplate
        {
            get;
            set;
        }
    }
}
