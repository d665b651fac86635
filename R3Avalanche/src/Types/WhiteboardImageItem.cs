/*
 * Describes a whiteboard item for a placed image, made of a rectangle and an image id. It can be
 * saved in three ways: through protobuf members, through `ISerializable` with keys routed through
 * `Versioning`, and through a byte-keyed diff dictionary. The diff holds only the fields that
 * differ from another item, and it is applied to a clone. The draw order is computed from the
 * image's area. Moving and resizing both map the rectangle from the old selection bounds to the
 * new ones, and content substitution swaps in a new image id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using R3.Avalanche.Whiteboard;
using ProtoBuf;

namespace R3.Avalanche.Types
{
    [Serializable]
    [ProtoContract]
    public class WhiteboardImageItem : WhiteboardItemBase
    {
        /// <summary>
        /// Field name passed to the content substitutor along with the owner id.
        /// </summary>
        public static string IMAGE_ID_FIELD_NAME = "ImageId";

        /// <summary>
        /// Protobuf field numbers identify the data on the wire, so changing them stops existing
        /// data from reading back.
        /// </summary>
        [ProtoMember(1)]
        private Rect bounds;

        [ProtoMember(2)]
        private string imageId;

        // DIFF registration
        private const byte DIFF_FIELD_BOUNDS = 1;
        /// <summary>
        /// Keys in the diff dictionary. The generate and apply methods must use the same key for
        /// each field.
        /// </summary>
        private const byte DIFF_FIELD_IMAGEID = 2;

        public WhiteboardImageItem()
        {

        }

        /// <summary>
        /// The `zIndex` field is set to 0, but the `ZIndex` property below computes its value from
        /// the bounds and does not read this field.
        /// </summary>
        public WhiteboardImageItem(Guid guid, string createdBy, Rect bounds, string imageId) : base(guid, createdBy)
        {
            this.bounds = bounds;
            this.imageId = imageId;
            this.zIndex = 0;   // z-index is precalculated for images
        }

        /// <summary>
        /// The keys must match the ones written by `GetObjectData`. A missing image id comes back
        /// as an empty string.
        /// </summary>
        protected WhiteboardImageItem(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // Get the serialiser set up and use it to pick up our stored vars
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardImageItem));
            bounds = (Rect)info.GetValue("WhiteboardImageItem_bounds", typeof(Rect));
            imageId = info.GetString("WhiteboardImageItem_imageId", "");
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            // Get the serialiser set up and use it to store our vars
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(WhiteboardImageItem));
            info.AddValue("WhiteboardImageItem_bounds", bounds);
            info.AddValue("WhiteboardImageItem_imageId", imageId);
        }

        /// <summary>
        /// Records values from `other`, so applying the dictionary to a clone of this item
        /// reproduces `other`'s bounds and image id. Fields that are equal are left out.
        /// </summary>
        protected override void generateDiffDictionaryForWhiteboardItemSpecificFields(WhiteboardItemBase other, Dictionary<byte, byte[]> changes)
        {
            var that = other as WhiteboardImageItem;
            if (that != null)
            {
                if (this.bounds != that.bounds)
                {
                    changes[DIFF_FIELD_BOUNDS] = SerializeUtilsRawElement.ConvertRectToByteArray(that.bounds);
                }
                if (this.imageId != that.imageId)
                {
                    changes[DIFF_FIELD_IMAGEID] = SerializeUtilsRawElement.ConvertStringToByteArray(that.imageId);
                }
            }
        }

        /// <summary>
        /// Only keys present in the dictionary are changed; any other field keeps the clone's
        /// value.
        /// </summary>
        protected override void applyDiffDictionaryForWhiteboardItemSpecificFields(Dictionary<byte, byte[]> changes, WhiteboardItemBase cloned)
        {
            var clone = cloned as WhiteboardImageItem;
            if (clone != null)
            {
                if (changes.ContainsKey(DIFF_FIELD_BOUNDS))
                {
                    clone.bounds = SerializeUtilsRawElement.ConvertByteArrayToRect(changes[DIFF_FIELD_BOUNDS]);
                }
                if (changes.ContainsKey(DIFF_FIELD_IMAGEID))
                {
                    clone.imageId = SerializeUtilsRawElement.ConvertByteArrayToString(changes[DIFF_FIELD_IMAGEID]);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Bounds of the whiteboard image on the Whiteboard
        /// </summary>
        public Rect Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        /// <summary>
        /// ImageId (mediaId) of the image used for this whiteboard image
        /// </summary>
        public string ImageId
        {
            get { return imageId; }
            set { imageId = value; }
        }

        public override int ZIndex
        {
            get
            {
                // Larger images get a lower value: a 100 by 50 image yields int.MaxValue - 5000.
                // The cast drops any fractional area.
                return int.MaxValue - (int)(bounds.Width * bounds.Height);
            }
        }

        #endregion Properties

        #region Equality

        public bool Equals(WhiteboardImageItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The base fields must match too. The image id comparison is null-safe, so two null
            // ids count as equal.
            return base.Equals(other) && other.bounds.Equals(bounds) && Equals(other.imageId, imageId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return this.Equals(obj as WhiteboardImageItem);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier mixes the base hash, the bounds and the id. Overflow wraps
                // because of `unchecked`.
                int result = (base.GetHashCode() * 397) ^ bounds.GetHashCode();
                result = (result * 397) ^ (imageId != null ? imageId.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// `object.Equals` handles nulls on either side before calling the virtual `Equals`.
        /// </summary>
        public static bool operator ==(WhiteboardImageItem left, WhiteboardImageItem right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(WhiteboardImageItem left, WhiteboardImageItem right)
        {
            return !Equals(left, right);
        }

        #endregion Equality

        /// <summary>
        /// Redefine this to do what ever tasks are required in the context of resizing the board
        /// </summary>
        /// <param name="oldSelectionBounds"></param>
        /// <param name="newSelectionBounds"></param>
        /// <returns></returns>
        public override bool Resize(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            // Scales and shifts the bounds by the same proportions that take the old selection to
            // the new one. Returns true only when the bounds actually change.
            var newBounds = WhiteboardUtils.CalculateEquivalentBoundsWithinNewBounds(this.Bounds, oldSelectionBounds, newSelectionBounds);
            if (Bounds != newBounds)
            {
                Bounds = newBounds;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Redefine this to do what ever tasks are required in the context of changing the board
        /// </summary>
        /// <param name="oldSelectionBounds"></param>
        /// <param name="newSelectionBounds"></param>
        /// <returns></returns>
        public override bool Move(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            // A move uses the same proportional mapping as a resize.
            return Resize(oldSelectionBounds, newSelectionBounds, boardSize);
        }

        public override void ApplyContentSubstution(ContentIdSubstitutor substitutor, Guid ownerId)
        {
            // The substitutor is given the current id, the owner's id as a string and the field
            // name, and it returns the replacement id.
            imageId = substitutor.GetNewSubstitution(imageId, ownerId.ToString(), IMAGE_ID_FIELD_NAME);
        }

        public override IEnumerable<string> GetAllUsedContentIds()
        {
            // Returns null rather than an empty sequence when there is no image id, so callers
            // must handle null.
            return string.IsNullOrEmpty(imageId) ? null : new string[] { imageId };
        }
    }
}
