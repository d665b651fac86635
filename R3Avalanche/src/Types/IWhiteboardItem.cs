using ProtoBuf;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace R3.Avalanche.Types
{
    [ProtoContract]
    [ProtoInclude(50000, typeof(WhiteboardItemBase))]
    public interface IWhiteboardItem : ISerializable
    {
        Guid Guid { get; }
        int ZIndex { get; set; }
        string CreatedBy { get; }
        bool IsUserCreated { get; }

        /// <summary>
        /// Returns IWhiteboardItem rather than object, unlike ICloneable.Clone.
        /// </summary>
        IWhiteboardItem Clone();
        
        /// <summary>
        /// We have overrides in any item that has constraints on re-sizing.
        /// returns true if the item has moved
        /// </summary>
        /// <param name="oldSelectionBounds"></param>
        /// <param name="newSelectionBounds"></param> 
        bool Resize(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize);

        /// <summary>
        /// returns true if the item has moved
        /// </summary>
        bool Move(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize);

        void ApplyGuidSubstution(GuidSubstitutor substitutor);

        void ApplyContentSubstution(ContentIdSubstitutor substitutor, Guid ownerId);

        IEnumerable<string> GetAllUsedContentIds();
    }
}
