/*
 * A text item on a whiteboard: text, color, font size, an anchor point and a maximum width, on top
 * of the base item's identity and z-order. It serializes through protobuf members and
 * ISerializable. It also supplies the item-specific half of the base class's diff exchange; its
 * field ids 1 to 6 share one dictionary with the base ids 200 to 202 without clashing. Equality
 * covers every field. Move and Resize remap the anchor from the old selection bounds to the new
 * ones, and Resize also adjusts the wrap width.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using R3.Avalanche.Whiteboard;
using R3.Avalanche.Utils;
namespace R3.Avalanche.Types
{
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class WhiteboardTextItem : WhiteboardItemBase
    {
        // hidden fields for diff serialization
        private const byte DIFF_FIELD_TEXT = 1;
        private const byte DIFF_FIELD_FONT_SIZE = 2;
        private const byte DIFF_FIELD_COLOR = 3;
        private const byte DIFF_FIELD_ANCHOR_POINT_X = 4;
        private const byte DIFF_FIELD_ANCHOR_POINT_Y = 5;
        private const byte DIFF_FIELD_MAXWIDTH = 6;

        #region Member Fields
        [ProtoBuf.ProtoMember(1)]
        private Point anchorPoint;

        /// <summary>
        /// Wrap width for the text. PositiveInfinity means unbounded, a value that both Resize and
        /// the serialization fallback use.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        private double maxWidth;

        [ProtoBuf.ProtoMember(3)]
        private string text;

        [ProtoBuf.ProtoMember(4)]
        private Color color;

        [ProtoBuf.ProtoMember(5)]
        private double fontSize;
        #endregion // Fields

        #region ctor
        /// <summary>
        /// Chains to the base parameterless constructor, so the item gets a fresh GUID, a null
        /// creator and z-index 0.
        /// </summary>
        internal WhiteboardTextItem()
        {
        }

        /// <summary>
        /// Copies the reference's GUID as well as every field, so the copy compares equal to it
        /// under Equals below.
        /// </summary>
        public WhiteboardTextItem(WhiteboardTextItem reference)
            : base(reference.guid, reference.createdBy, reference.zIndex)
        {
            this.anchorPoint = reference.anchorPoint;
            this.maxWidth = reference.maxWidth;
            this.text = reference.text;
            this.color = reference.color;
            this.fontSize = reference.fontSize;
        }

        /// <summary>
        /// New text items always start at z-index 1.
        /// </summary>
        public WhiteboardTextItem(Guid guid, string createdBy, string text, Color color, double fontSize, Point anchorPoint, double maxWidth)
            : base(guid, createdBy, 1)
        {
            this.anchorPoint = anchorPoint;
            this.maxWidth = maxWidth;
            this.text = text;
            this.color = color;
            this.fontSize = fontSize;
        }

        #endregion
        #region Serialization Members
        /// <summary>
        /// Missing entries fall back to the origin, an unbounded width, empty text, dark green and
        /// the default font size. The color is stored as a long and converted back through ToLong
        /// and ToColor.
        /// </summary>
        protected WhiteboardTextItem(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = original_info.GetDeserializer(context, typeof(WhiteboardTextItem));
            this.anchorPoint = (Point)info.GetValue("WhiteboardTextItem_anchorPoint", typeof(Point), new Point());
            this.maxWidth = info.GetDouble("WhiteboardTextItem_maxWidth", double.PositiveInfinity);
            this.text = info.GetString("WhiteboardTextItem_text", "");
            this.color = info.GetInt64("WhiteboardTextItem_color", System.Windows.Media.Colors.DarkGreen.ToLong()).ToColor();
            this.fontSize = info.GetInt32("WhiteboardTextItem_fontSize", WhiteboardConstants.DefaultFontSize);
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Base entries are written first, matching the constructor chain, in which the base
            // reads its entries before this class does.
            base.GetObjectData(original_info, context);
            var info = original_info.GetSerializer(context, typeof(WhiteboardTextItem));
            info.AddValue("WhiteboardTextItem_anchorPoint", anchorPoint);
            info.AddValue("WhiteboardTextItem_maxWidth", maxWidth);
            info.AddValue("WhiteboardTextItem_text", text);
            info.AddValue("WhiteboardTextItem_color", color.ToLong());
            info.AddValue("WhiteboardTextItem_fontSize", fontSize);
        }
        #endregion // Serialization Members

        #region Properties
        public Point AnchorPoint
        {
            get { return anchorPoint; }
            set
            {
                anchorPoint = value;
            }
        }
        public double MaxWidth
        {
            get { return maxWidth; }
            set
            {
                maxWidth = value;
            }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        public double FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
        #endregion // Properties

        #region IDiffValueType Impl
        /// <summary>
        /// Compares this item (the old state) with other (the target) and, for each field that
        /// differs, records the target's value; if other is not a text item, nothing is added. Text
        /// is stored as a StringDiffUtils diff from the old text rather than as the full string, so
        /// it only applies to an item holding that same old text. Doubles compare with !=, so a NaN
        /// always counts as changed.
        /// </summary>
        protected override void generateDiffDictionaryForWhiteboardItemSpecificFields(WhiteboardItemBase other, System.Collections.Generic.Dictionary<byte, byte[]> changes)
        {
            var o = other as WhiteboardTextItem;
            if (o != null)
            {
                if (this.text != o.text)
                {
                    changes[DIFF_FIELD_TEXT] = StringDiffUtils.GenerateDiff(this.text, o.text);
                }
                if (this.fontSize != o.fontSize)
                {
                    changes[DIFF_FIELD_FONT_SIZE] = SerializeUtilsRawElement.ConvertDoubleToByteArray(o.fontSize);
                }
                if (this.color != o.color)
                {
                    // Four bytes in A, R, G, B order; the apply side reads them back by index in
                    // the same order.
                    changes[DIFF_FIELD_COLOR] = new[] { o.color.A, o.color.R, o.color.G, o.color.B };
                }
                if (this.anchorPoint.X != o.anchorPoint.X)
                {
                    changes[DIFF_FIELD_ANCHOR_POINT_X] = SerializeUtilsRawElement.ConvertDoubleToByteArray(o.anchorPoint.X);
                }
                if (this.anchorPoint.Y != o.anchorPoint.Y)
                {
                    changes[DIFF_FIELD_ANCHOR_POINT_Y] = SerializeUtilsRawElement.ConvertDoubleToByteArray(o.anchorPoint.Y);
                }
                if (this.maxWidth != o.maxWidth)
                {
                    changes[DIFF_FIELD_MAXWIDTH] = SerializeUtilsRawElement.ConvertDoubleToByteArray(o.maxWidth);
                }
            }
        }

        /// <summary>
        /// Writes into the clone made by ApplyDiff, never into this instance. Keys absent from the
        /// dictionary leave the clone's copied value in place.
        /// </summary>
        protected override void applyDiffDictionaryForWhiteboardItemSpecificFields(System.Collections.Generic.Dictionary<byte, byte[]> changes, WhiteboardItemBase cloned)
        {
            var compositeText = cloned as WhiteboardTextItem;
            if (compositeText != null)
            {
                if (changes.ContainsKey(DIFF_FIELD_TEXT))
                {
                    compositeText.text = StringDiffUtils.ApplyDiff(compositeText.text, changes[DIFF_FIELD_TEXT]);
                }
                if (changes.ContainsKey(DIFF_FIELD_FONT_SIZE))
                {
                    compositeText.fontSize = SerializeUtilsRawElement.ConvertByteArrayToDouble(changes[DIFF_FIELD_FONT_SIZE]);
                }
                if (changes.ContainsKey(DIFF_FIELD_COLOR))
                {
                    var colorValues = changes[DIFF_FIELD_COLOR];
                    compositeText.color = System.Windows.Media.Color.FromArgb(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
                }
                // Point is a struct, so it is copied, edited and stored back. If only X arrived,
                // for example anchor (10, 20) with a new X of 35, the result is (35, 20).
                if (changes.ContainsKey(DIFF_FIELD_ANCHOR_POINT_X) || changes.ContainsKey(DIFF_FIELD_ANCHOR_POINT_Y))
                {
                    var newAnchorPoint = compositeText.anchorPoint;
                    if (changes.ContainsKey(DIFF_FIELD_ANCHOR_POINT_X))
                    {
                        newAnchorPoint.X = SerializeUtilsRawElement.ConvertByteArrayToDouble(changes[DIFF_FIELD_ANCHOR_POINT_X]);
                    }
                    if (changes.ContainsKey(DIFF_FIELD_ANCHOR_POINT_Y))
                    {
                        newAnchorPoint.Y = SerializeUtilsRawElement.ConvertByteArrayToDouble(changes[DIFF_FIELD_ANCHOR_POINT_Y]);
                    }
                    compositeText.anchorPoint = newAnchorPoint;
                }
                if (changes.ContainsKey(DIFF_FIELD_MAXWIDTH))
                {
                    compositeText.maxWidth = SerializeUtilsRawElement.ConvertByteArrayToDouble(changes[DIFF_FIELD_MAXWIDTH]);
                }
            }
        }
        #endregion // IDiffValueType Impl
        #region Equality

        /// <summary>
        /// Two text items are equal only when the GUID (via base.Equals) and every text field
        /// match. The static object.Equals used on text treats two nulls as equal.
        /// </summary>
        public bool Equals(WhiteboardTextItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) && other.anchorPoint.Equals(anchorPoint) && other.maxWidth.Equals(maxWidth) && Equals(other.text, text) && other.color.Equals(color) && other.fontSize.Equals(fontSize);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Any object that is not a WhiteboardTextItem becomes null here and so compares
            // unequal.
            return Equals(obj as WhiteboardTextItem);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the base GUID hash and folds in each field that Equals compares, so
                // equal items hash alike.
                int hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ anchorPoint.GetHashCode();
                hashCode = (hashCode * 397) ^ maxWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ (text != null ? text.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ color.GetHashCode();
                hashCode = (hashCode * 397) ^ fontSize.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(WhiteboardTextItem left, WhiteboardTextItem right)
        {
            // The static object.Equals returns true for two nulls and false when only one is null;
            // otherwise it calls the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(WhiteboardTextItem left, WhiteboardTextItem right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region Transformation / Interaction
        public override bool Move(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            // Only the anchor is remapped and maxWidth stays the same. The return value tells
            // whether the position actually changed.
            Point newPt = WhiteboardUtils.CalculateEquivalentLocationWithinNewBounds(AnchorPoint, oldSelectionBounds, newSelectionBounds);
            if (this.AnchorPoint != newPt)
            {
                this.AnchorPoint = newPt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns true. The new anchor is computed first, then maxWidth is chosen by one of
        /// three cases.
        /// </summary>
        public override bool Resize(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            Point originalAnchorPoint = this.AnchorPoint;
            var newAnchorPoint = WhiteboardUtils.CalculateEquivalentLocationWithinNewBounds(originalAnchorPoint, oldSelectionBounds, newSelectionBounds);

            // Bounds that run past the board's right edge make the text unbounded.
            if (newSelectionBounds.Right > boardSize.Width)
            {
                this.maxWidth = Double.PositiveInfinity;
            }
            else if (this.maxWidth == Double.PositiveInfinity)
            {
                // An unbounded width becomes the space from the new anchor to the right edge of
                // the bounds. Example: Left 10, Width 200 and anchor X 50 give 200 − 40 = 160.
                this.maxWidth = newSelectionBounds.Width - (newAnchorPoint.X - newSelectionBounds.Left);
            }
            else
            {
                // A bounded width scales with the horizontal stretch and is clamped at 0. Example:
                // old width 100, new width 150 and maxWidth 80 give 80 × 1.5 = 120.
                var fontWidthScale = newSelectionBounds.Width / oldSelectionBounds.Width;
                this.maxWidth = Math.Max(0, this.maxWidth * fontWidthScale);
            }
            this.AnchorPoint = newAnchorPoint;
            return true;
        }
        #endregion // Transformation / Interaction
    }
}
