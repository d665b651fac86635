using System.Collections.Generic;
using System.Drawing;
using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
    /// <summary>
    /// The timeline's icons, by the nicknames in TimelineIconIds: the program's image resource of
    /// that name, or a blank placeholder where the resources hold none.
    /// </summary>
    public static class DefaultIcons
    {
        private static Dictionary<string, Image> timelineIcons;

        public static Dictionary<string, Image> TimelineIcons
        {
            get
            {
                if (timelineIcons == null)
                {
                    var icons = new Dictionary<string, Image>();
                    foreach (string nickname in TimelineIconIds.ALL_ICON_NICKNAMES)
                    {
                        icons[nickname] = (R3.Avalanche.Properties.Resources.ResourceManager.GetObject(nickname) as Image) ?? new Bitmap(16, 16);
                    }
                    timelineIcons = icons;
                }
                return timelineIcons;
            }
        }
    }
}
