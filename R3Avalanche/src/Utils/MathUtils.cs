using System;
using System.Drawing;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// General utility methods for performing mathematical operations where the operation is not self-evident (ie, not simple addition or subtraction).
    /// Note: if .NET Framework 3.5 or greater is available, consider using can System.LINQ.Enumerable.Max()/.Min() or the MoreLINQ equivalent.
    /// </summary>
    public static class MathUtils
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// If minimum exceeds maximum, the result is always maximum: ClipToRange(5, 10, 0) returns
        /// 0.
        /// </summary>
        public static short ClipToRange(short value, short minimum, short maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static int ClipToRange(this int value, int minimum, int maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static decimal ClipToRange(decimal value, decimal minimum, decimal maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        /// <summary>
        /// A NaN value passes through Math.Max and Math.Min and comes back as NaN.
        /// </summary>
        public static float ClipToRange(float value, float minimum, float maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static double ClipToRange(this double value, double minimum, double maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static TimeSpan ClipToRange(TimeSpan value, TimeSpan minimum, TimeSpan maximum)
        {
            return TimeSpan.FromTicks(Math.Min(Math.Max(minimum.Ticks, value.Ticks), maximum.Ticks));
        }

        public static long ClipToRange(long value, long minimum, long maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static UInt64 ClipToRange(UInt64 value, UInt64 minimum, UInt64 maximum)
        {
            return Math.Min(Math.Max(minimum, value), maximum);
        }

        public static Point ClipToRange(Point value, Point minimum, Point maximum)
        {
            int newX = Math.Min(Math.Max(minimum.X, value.X), maximum.X);
            int newY = Math.Min(Math.Max(minimum.Y, value.Y), maximum.Y);
            return new Point(newX,newY);
        }

        /// <summary>
        /// Returns the Min of the given values
        /// </summary>
        public static double Min(double firstValue, params double[] values)
        {
            double min = firstValue;
            foreach (double val in values)
                if (val < min)
                    min = val;
            return min;
        }

        public static int Min(int firstValue, params int[] values)
        {
            int min = firstValue;
            foreach (int val in values)
                if (val < min)
                    min = val;
            return min;
        }

        public static double Max(double firstValue, params double[] values)
        {
            double max = firstValue;
            foreach (double val in values)
                if (val > max)
                    max = val;
            return max;
        }

        public static int Max(int firstValue, params int[] values)
        {
            int max = firstValue;
            foreach (int val in values)
                if (val > max)
                    max = val;
            return max;
        }

        /// <summary>
        /// Returns the Min value in an array of integers.
        /// </summary>
        /// <param name="values">Array containing all values of type 'int' from wich to find the Min</param>
        /// <returns>int containing minimum value of 'int'</returns>
        public static int Min(int[] values)
        {
            if (values == null || values.Length == 0)
                throw new ArgumentException("Can't use Min on empty array.");
            List<int> valueList = new List<int>(values);
            int min = valueList[0];
            valueList.RemoveAt(0);
            return Min(min, valueList.ToArray());
        }

        /// <summary>
        /// Returns the Min value in an array of doubles.
        /// </summary>
        /// <param name="values">Array containing all values of type 'double' from wich to find the Min</param>
        /// <returns>double containing minimum value of 'double'</returns>
        public static double Min(double[] values)
        {
            if (values == null || values.Length == 0)
                throw new ArgumentException("Can't use Min on empty array.");
            List<double> valueList = new List<double>(values);
            double min = valueList[0];
            valueList.RemoveAt(0);
            return Min(min, valueList.ToArray());
        }

        /// <summary>
        /// Returns the Max value in an array of integers.
        /// </summary>
        /// <param name="values">Array containing all values of type 'int' from wich to find the Max</param>
        /// <returns>int containing Max value of 'int'</returns>
        public static int Max(int[] values)
        {
            if (values == null || values.Length == 0)
                throw new ArgumentException("Can't use Min on empty array.");
            List<int> valueList = new List<int>(values);
            int max = valueList[0];
            valueList.RemoveAt(0);
            return Max(max, valueList.ToArray());
        }

        /// <summary>
        /// Returns the Max value in an array of doubles.
        /// </summary>
        /// <param name="values">Array containing all values of type 'double' from wich to find the Max</param>
        /// <returns>double containing Max value of 'double'</returns>
        public static double Max(double[] values)
        {
            if (values == null || values.Length == 0)
                throw new ArgumentException("Can't use Min on empty array.");
            List<double> valueList = new List<double>(values);
            double max = valueList[0];
            valueList.RemoveAt(0);
            return Max(max, valueList.ToArray());
        }

        /// <summary>
        /// Returns true if minimum <= value <= maximum, false otherwise
        /// </summary>
        public static bool IsInRange(double value, double min, double max)
        {
            return (min <= value && value <= max);
        }

        /// <summary>
        /// Returns a value in [min, max). Swapped bounds give a value in (max, min].
        /// </summary>
        public static double Randomize(double min, double max)
        {
            double range = max - min;
            return min + (random.NextDouble() * range);
        }

        /// <summary>
        /// max is exclusive: Randomize(1, 6) returns 1 to 5.
        /// </summary>
        public static int Randomize(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>
        /// A progress value outside 0..1 extrapolates beyond min or max.
        /// </summary>
        public static float Interpolate(float min, float max, float progress)
        {
            return (min + (max - min) * progress);
        }

        public static double Interpolate(double min, double max, double progress)
        {
            return (min + (max - min) * progress);
        }

        /// <summary>
        /// Smoothstep curve with f(0) = 0, f(0.5) = 0.5 and f(1) = 1. For example, f(0.25) = 0.0625
        /// * 2.5 = 0.15625. Inputs are expected in 0..1.
        /// </summary>
        public static float EaseInEaseOut(float x)
        {
            return x * x * (3 - 2 * x);
        }

        /// <summary>
        /// Inverse of Interpolate: value 15 between 10 and 20 gives 0.5. Values outside the range
        /// give results below 0 or above 1, and an empty range returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public static double ProportionBetween(double value, double min, double max)
        {
            if (max == min)
                return 0.0;
            return ((value - min) / (max - min));
        }

        /// <summary>
        /// Euclidean distance: (0,0) to (3,4) is 5.
        /// </summary>
        public static double GetDistanceBetween(Point point1, Point point2)
        {
            return getDistance(point2.X - point1.X, point2.Y - point1.Y);
        }

        public static double GetDistanceBetween(double point1X, double point1Y, double point2X, double point2Y)
        {
            return getDistance(point2X - point1X, point2Y - point1Y);
        }

        private static double getDistance(double delta_x, double delta_y)
        {
            return Math.Sqrt(delta_x * delta_x + delta_y * delta_y);
        }
    }
}
