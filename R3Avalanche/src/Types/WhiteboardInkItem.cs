/*
 * Describes a whiteboard item holding ink strokes. The strokes live in memory as a
 * `StrokeCollection`. For protobuf and `ISerializable` they pass through `StrokesAsCompactBinary`,
 * which encodes a version byte and a stroke count, then for each stroke its colour, width, height,
 * highlighter flag, point count and X/Y pairs. Writing always produces version 2, which uses
 * floats; reading also accepts version 1, which uses doubles. A diff carries the whole stroke
 * collection, and resize and move apply one affine transform to every stroke.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Linq;
using R3.Avalanche.Whiteboard;
using R3.Avalanche.Utils;
using ProtoBuf;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A whiteboard item that holds an ink image on the board. Strokes can be Stylus, Mouse or whatever
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class WhiteboardInkItem : WhiteboardItemBase
    {
        // The strokes as held in memory - serialised through StrokesAsCompactBinary
        private StrokeCollection strokes;

        // Serialize Ids
        private const string SERIALIZATION_ID_STROKES = "WBINK_S";
        /// <summary>
        /// Version 1 stores width, height and point coordinates as doubles; version 2 stores them
        /// as floats.
        /// </summary>
        private const byte STROKE_SERIALIZATION_FORMAT_V1 = 1;
        private const byte STROKE_SERIALIZATION_FORMAT_V2 = 2;

        // DIFF Ids
        private const byte DIFF_FIELD_STROKES = 1;

        internal WhiteboardInkItem()
        {
            
        }

        /// <summary>
        /// Each stroke is tagged with this item's id, and the same `Stroke` objects go into the
        /// collection.
        /// </summary>
        public WhiteboardInkItem(Guid guid, string createdBy, IEnumerable<Stroke> strokes) : base(guid, createdBy)
        {
            this.strokes = new StrokeCollection(strokes);
            foreach (var s in strokes)
            {
                WhiteboardUtils.SetStrokeItemId(s, guid);
            }
        }


        /// <summary>
        /// Goes through the property setter, so a bad stroke blob is rethrown with a
        /// whiteboard-specific message.
        /// </summary>
        protected WhiteboardInkItem(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardInkItem));
            StrokesAsCompactBinary = ((byte[])info.GetValue(SERIALIZATION_ID_STROKES, typeof(byte[]), null));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(WhiteboardInkItem));
            info.AddValue(SERIALIZATION_ID_STROKES, StrokesAsCompactBinary);
        }

        #region Ink Storage Markup

        /// <summary>
        /// A null collection is written as an empty one, a version byte and a zero count. Only
        /// colour, width, height, highlighter flag and X/Y are written; other stroke and point data
        /// do not survive a round trip. The float casts round values, so 1234.56789 comes back as
        /// the nearest float.
        /// </summary>
        public static byte[] ConvertStrokeCollectionToByteArray(StrokeCollection strokes)
        {
            List<byte> bytes = new List<byte>();

            SerializeUtilsRawElement.SerializeByte(ref bytes, STROKE_SERIALIZATION_FORMAT_V2);

            int count = strokes != null ? strokes.Count : 0;
            SerializeUtilsRawElement.SerializeInt32(ref bytes, count);

            if (strokes != null)
            {
                foreach (var s in strokes)
                {
                    // The Color
                    SerializeUtilsRawElement.SerializeColor(ref bytes, s.DrawingAttributes.Color);

                    // The width and height
                    SerializeUtilsRawElement.SerializeFloat(ref bytes, (float)s.DrawingAttributes.Width);
                    SerializeUtilsRawElement.SerializeFloat(ref bytes, (float)s.DrawingAttributes.Height);

                    // Highlighter status
                    SerializeUtilsRawElement.SerializeBoolean(ref bytes, s.DrawingAttributes.IsHighlighter);

                    // The points that make up the stroke
                    var points = s.StylusPoints;
                    int pointsCount = points != null ? points.Count : 0;
                    SerializeUtilsRawElement.SerializeInt32 (ref bytes, pointsCount);

                    if (points != null)
                    {
                        foreach (var p in points)
                        {
                            SerializeUtilsRawElement.SerializeFloat(ref bytes, (float)p.X);
                            SerializeUtilsRawElement.SerializeFloat(ref bytes, (float)p.Y);
                        }
                    }
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Null input gives an empty collection. An unrecognised version byte also gives an empty
        /// collection rather than an error.
        /// </summary>
        public static StrokeCollection ConvertByteArrayToStrokeCollection(byte[] binary)
        {
            if (binary != null)
            {
                // Prepare
                var result = new StrokeCollection();
                int offset = 0;

                // Get the version
                byte version = SerializeUtilsRawElement.DeserializeByte(binary, ref offset);
                if (version == STROKE_SERIALIZATION_FORMAT_V1 || version == STROKE_SERIALIZATION_FORMAT_V2)
                {
                    // Get the number of strokes
                    int strokesCount = SerializeUtilsRawElement.DeserializeInt32(binary, ref offset);

                    for (int strokeIndex = 0; strokeIndex < strokesCount; strokeIndex++)
                    {
                        // Construct the attributes using the serialised values
                        DrawingAttributes da = new DrawingAttributes();
                        da.Color = SerializeUtilsRawElement.DeserializeColor(binary, ref offset);

                        // The version decides the size of every numeric field that follows, so it
                        // is checked again for each value.
                        if (version == STROKE_SERIALIZATION_FORMAT_V1)
                        {
                            da.Width = SerializeUtilsRawElement.DeserializeDouble(binary, ref offset);
                            da.Height = SerializeUtilsRawElement.DeserializeDouble(binary, ref offset);
                        }
                        else
                        {
                            da.Width = SerializeUtilsRawElement.DeserializeFloat(binary, ref offset);
                            da.Height = SerializeUtilsRawElement.DeserializeFloat(binary, ref offset);
                        }

                        da.IsHighlighter = SerializeUtilsRawElement.DeserializeBoolean(binary, ref offset);

                        // Construct the array of points
                        int pointsCount = SerializeUtilsRawElement.DeserializeInt32(binary, ref offset);
                        var points = new StylusPointCollection();
                        for (int pointIndex = 0; pointIndex < pointsCount; pointIndex++)
                        {
                            double x, y;
                            if (version == STROKE_SERIALIZATION_FORMAT_V1)
                            {
                                x = SerializeUtilsRawElement.DeserializeDouble(binary, ref offset);
                                y = SerializeUtilsRawElement.DeserializeDouble(binary, ref offset);
                            }
                            else
                            {
                                x = SerializeUtilsRawElement.DeserializeFloat(binary, ref offset);
                                y = SerializeUtilsRawElement.DeserializeFloat(binary, ref offset);
                            }
                            points.Add(new StylusPoint(x, y));
                        }

                        // Add the stroke to the result
                        result.Add(new Stroke(points, da));
                    }
                }

                return result;
            }
            else
            {
                return new StrokeCollection();
            }
        }

        #endregion Ink Storage markup

        /// <summary>
        /// Uses `StrokeCollection.Equals`, not the tolerant `EqualsSame`. When a difference is
        /// reported, the other item's entire collection is encoded, not just the strokes that
        /// changed.
        /// </summary>
        protected override void generateDiffDictionaryForWhiteboardItemSpecificFields(WhiteboardItemBase other, Dictionary<byte, byte[]> changes)
        {
            WhiteboardInkItem i = other as WhiteboardInkItem;
            if (i != null)
            {
                // strokes
                if (!strokes.Equals(i.strokes))
                {
                    changes[DIFF_FIELD_STROKES] = ConvertStrokeCollectionToByteArray(i.strokes);
                }
            }
        }

        /// <summary>
        /// Replaces the clone's whole stroke collection with the decoded one.
        /// </summary>
        protected override void applyDiffDictionaryForWhiteboardItemSpecificFields(Dictionary<byte, byte[]> changes, WhiteboardItemBase cloned)
        {
            WhiteboardInkItem i = cloned as WhiteboardInkItem;
            if (i != null)
            {
                // strokes
                if (changes.ContainsKey(DIFF_FIELD_STROKES))
                {
                    i.strokes = ConvertByteArrayToStrokeCollection(changes[DIFF_FIELD_STROKES]);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Unserialised strokes - actually access these.
        /// </summary>
        public StrokeCollection Strokes
        {
            get { return strokes; }
            set { strokes = value; }
        }

        /// <summary>
        /// Serialised strokes - DO NOT access these except by serialisation system
        /// </summary>
        [ProtoMember(1,OverwriteList=true)]
        public byte[] StrokesAsCompactBinary
        {
            // The getter re-encodes every time it is read, and the setter rebuilds the whole
            // collection.
            get { return ConvertStrokeCollectionToByteArray(strokes); }
            set
            {
                try
                {
                    strokes = ConvertByteArrayToStrokeCollection(value);
                }
                catch (Exception e)
                {
                    throw new Exception("There was an error loading strokes into a whiteboard ink item", e);
                }
            }
        }


        #endregion Properties

        /// <summary>
        /// Strokes match when counts, colours and points agree. Points count as equal when within
        /// 0.1 on both axes, so coordinates 10.00 and 10.05 match.
        /// </summary>
        public override bool Equals(object obj)
        {
            WhiteboardInkItem other = obj as WhiteboardInkItem;
            if (other == null)
            {
                return false;
            }

            if (!base.Equals(obj))
            {
                return false;
            }

            if (strokes.Count != other.strokes.Count)
            {
                return false;
            }

            if (!strokes.EqualsSame(other.strokes))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The hash uses only the base hash and the stroke count, so items that are equal still
        /// hash alike under the point tolerance. For example, a base hash of 7 with 3 strokes gives
        /// (7 + 3) * 3 = 30.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            if (strokes != null)
            {
                hash = hash + strokes.Count;
                hash = hash * strokes.Count;
            }

            return hash;
        }

        /// <summary>
        /// Redefine this to do what ever tasks are required in the context of resizing the board
        /// </summary>
        /// <param name="oldSelectionBounds"></param>
        /// <param name="newSelectionBounds"></param>
        /// <returns></returns>
        public override bool Resize(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            // Always reports a change, unlike the image item, which compares its bounds.
            TransformStrokes(oldSelectionBounds, newSelectionBounds);
            return true;
        }

        /// <summary>
        /// Redefine this to do what ever tasks are required in the context of changing the board
        /// </summary>
        /// <param name="oldSelectionBounds"></param>
        /// <param name="newSelectionBounds"></param>
        /// <returns></returns>
        public override bool Move(Rect oldSelectionBounds, Rect newSelectionBounds, Size boardSize)
        {
            TransformStrokes(oldSelectionBounds, newSelectionBounds);
            return true;
        }

        /// <summary>
        /// With old bounds (0,0,100,100) and new bounds (50,50,200,100), the scale is 2 by 1 and
        /// the point (10,10) ends at (70,60). Old bounds with zero width or height make the scale
        /// infinite or NaN. Passing false leaves the pen tip shape unscaled.
        /// </summary>
        public void TransformStrokes(Rect oldSelectionBounds, Rect newSelectionBounds)
        {
            Matrix transform = new Matrix();

            // Calculate the scaling required
            double scaleX = newSelectionBounds.Width / oldSelectionBounds.Width;
            double scaleY = newSelectionBounds.Height / oldSelectionBounds.Height;

            // Translate to origin, scale, translate to new wanted position
            transform.Translate(-oldSelectionBounds.Left, -oldSelectionBounds.Top);
            transform.Scale(scaleX, scaleY);
            transform.Translate(newSelectionBounds.Left, newSelectionBounds.Top);

            // Go and transform
            strokes.Transform(transform, false);
        }

        /// <summary>
        /// Copies each stroke so the clone does not share `Stroke` objects with this item;
        /// transforming one item then leaves the other untouched.
        /// </summary>
        public override IWhiteboardItem Clone()
        {
            var wbItem = (WhiteboardInkItem)base.Clone();

            wbItem.Strokes = new StrokeCollection(strokes.Select(stroke => stroke.Clone()));

            return wbItem;
        }
    }
}
