/*
 * Converts comparison operators to text and back, in a short symbolic form or a long wording. It
 * also formats reference values for display. The parser accepts exactly the strings the formatter
 * produces, so either form survives a round trip.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{

    public static class SimVarUtils
    {
        public static string SimVarComparisonTypeToString(SimVarComparisonType comparison, bool shortForm)
        {
            switch (comparison)
            {
                case SimVarComparisonType.LessThan:
                    return shortForm ? "<" : "is less than";
                case SimVarComparisonType.LessOrEqual:
                    return shortForm ? "<=" : "is less than or equal to";
                case SimVarComparisonType.EqualTo:
                    return shortForm ? "=" : "is equal to";
                case SimVarComparisonType.GreaterOrEqual:
                    return shortForm ? ">=" : "is greater than or equal to";
                case SimVarComparisonType.GreaterThan:
                    return shortForm ? ">" : "is greater than";
                case SimVarComparisonType.NotEqualTo:
                    return shortForm ? "!=" : "is not equal to";
                default:
                    throw new Exception("Unhandled comparison type: " + comparison);
            }
        }

        public static SimVarComparisonType StringToSimVarComparisonType(string text)
        {
            // Matching is exact and case-sensitive, so "Is less than" or " < " falls through and
            // throws.
            switch (text)
            {
                case "<":
                case "is less than":
                    return SimVarComparisonType.LessThan;
                case "<=":
                case "is less than or equal to":
                    return SimVarComparisonType.LessOrEqual;
                case "=":
                case "is equal to":
                    return SimVarComparisonType.EqualTo;
                case ">=":
                case "is greater than or equal to":
                    return SimVarComparisonType.GreaterOrEqual;
                case ">":
                case "is greater than":
                    return SimVarComparisonType.GreaterThan;
                case "!=":
                case "is not equal to":
                    return SimVarComparisonType.NotEqualTo;
            }
            throw new Exception("Cannot convert text to comparison: " + text);
        }

        public static string ReferenceValueToString(object referenceValue)
        {
            // Strings are wrapped in double quotes, so abc is shown as "abc" and can be told apart
            // from a number.
            if (referenceValue is String)
                return string.Format("\"{0}\"", referenceValue);

            // A null value gives an empty string here.
            return Convert.ToString(referenceValue);
        }
    }
}
