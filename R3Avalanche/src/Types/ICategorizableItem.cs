/*
 * An item with a Guid that can be grouped and displayed. It supplies a category for a given style
 * string, plus a caption, sub-caption, icon key, tooltip, full description and index key.
 */
using System;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public interface ICategorizableItem
    {
        Guid Guid { get; }

        String GetCategory(String categoryStyle);

        String CategorizableItemCaption { get; }

        String CategorizableItemSubCaption { get; }

        String CategorizableItemIconKey { get; }

        String CategorizableItemTooltip { get; }

        String CategorizableItemFullDescription { get; }

        String CategorizableItemIndexKey { get; }
    }
}
