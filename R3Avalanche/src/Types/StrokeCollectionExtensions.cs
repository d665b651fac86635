using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.Serialization.Formatters;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Utility static extensions that enable easy comparison of stroke collections
    /// </summary>
    public static class StrokeCollectionExtensions
    {
        /// <summary>
        /// Order-sensitive: stroke i is compared only with stroke i. Only colour and point
        /// positions are checked; other drawing attributes such as width are not.
        /// </summary>
        public static bool EqualsSame(this StrokeCollection strokes1, StrokeCollection strokes2)
        {
            // Pre-calc the null-ness
            bool strokes1IsNull = (strokes1 == null);
            bool strokes2IsNull = (strokes2 == null);

            // If both same (e.g. both null), then return yes!
            if (strokes1IsNull && strokes2IsNull)
            {
                return true;
            }

            // If only one side is null, then they can't be consider equals
            if (strokes1IsNull || strokes2IsNull)
            {
                return false;
            }

            // Last chance is to actually compare the strokes individually
            if (strokes1.Count != strokes2.Count)
            {
                return false;
            }

            for (int index = 0; index < strokes1.Count; ++index)
            {
                // Colors must match
                if(!Object.Equals(strokes1[index].DrawingAttributes.Color, strokes2[index].DrawingAttributes.Color))
                {
                    return false;
                }

                // If any of the stylus point collections are different then return false
                if (StructureUtils.IsEnumerableEquals(strokes1[index].StylusPoints, strokes2[index].StylusPoints, equalStylusPoint) == false)
                {
                    return false;
                }
            }         

            // General exit when all done and all checks passed - they are equal!
            return true;
        }

        /// <summary>
        /// Positions match within a 0.1 tolerance on each axis, so X 10.05 and 10.0 count as equal.
        /// Pressure is not compared.
        /// </summary>
        private static bool equalStylusPoint(object pt1, object pt2)
        {
            var left_pt = (StylusPoint)pt1;
            var right_pt = (StylusPoint)pt2;

            return (Math.Abs(left_pt.X - right_pt.X) < 0.1f && Math.Abs(left_pt.Y - right_pt.Y) < 0.1f);
        }
    }
}
