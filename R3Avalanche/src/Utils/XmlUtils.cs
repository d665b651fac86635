/*
 * Reads typed values from XML relative to an XPathNavigator position, and converts strings to and
 * from a single-line escaped form. Each public GetAttribute* or GetElement* method only picks
 * between an attribute ("./@name") and a child element ("./name") and passes an optional messages
 * list to one private reader per type. Every reader selects that relative path and converts the
 * first match. When nothing matches it returns the caller's default, first appending a "missing"
 * message with the node's path and line position if a list was given. Element strings are also
 * decoded by FromSafeString, which reverses ToSafeString.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace R3.Avalanche.Utils
{
    public class XmlUtils
    {
        /// <summary>
        /// Attribute strings are returned as read; unlike GetElementString, they are not passed
        /// through FromSafeString.
        /// </summary>
        public static string GetAttributeString(XPathNavigator navigator, string name, string defaultValue)
        {
            return getString(navigator, false, name, defaultValue, null);
        }

        /// <summary>
        /// Passing a list records each missing attribute as a message; the default is still
        /// returned either way.
        /// </summary>
        public static string GetAttributeString(XPathNavigator navigator, string name, string defaultValue, List<string> messages)
        {
            return getString(navigator, false, name, defaultValue, messages);
        }

        public static bool GetAttributeBool(XPathNavigator navigator, string name, bool defaultValue)
        {
            return getBool(navigator, false, name, defaultValue, null);
        }

        public static bool GetAttributeBool(XPathNavigator navigator, string name, bool defaultValue, List<string> messages)
        {
            return getBool(navigator, false, name, defaultValue, messages);
        }

        public static int GetAttributeInt(XPathNavigator navigator, string name, int defaultValue)
        {
            return getInt(navigator, false, name, defaultValue, null);
        }

        public static int GetAttributeInt(XPathNavigator navigator, string name, int defaultValue, List<string> messages)
        {
            return getInt(navigator, false, name, defaultValue, messages);
        }

        public static float GetAttributeFloat(XPathNavigator navigator, string name, float defaultValue)
        {
            return getFloat(navigator, false, name, defaultValue, null);
        }

        public static float GetAttributeFloat(XPathNavigator navigator, string name, float defaultValue, List<string> messages)
        {
            return getFloat(navigator, false, name, defaultValue, messages);
        }

        public static object GetAttributeEnum(XPathNavigator navigator, string name, object defaultValue, Type enumeratedType)
        {
            return getEnum(navigator, false, name, defaultValue, enumeratedType, null);
        }

        public static object GetAttributeEnum(XPathNavigator navigator, string name, object defaultValue, Type enumeratedType, List<string> messages)
        {
            return getEnum(navigator, false, name, defaultValue, enumeratedType, messages);
        }

        public static TimeSpan GetAttributeTimeSpan(XPathNavigator navigator, string name, TimeSpan defaultValue)
        {
            return getTimeSpan(navigator, false, name, defaultValue, null);
        }

        public static TimeSpan GetAttributeTimeSpan(XPathNavigator navigator, string name, TimeSpan defaultValue, List<string> messages)
        {
            return getTimeSpan(navigator, false, name, defaultValue, messages);
        }

        public static DateTime GetAttributeDateTime(XPathNavigator navigator, string name, DateTime defaultValue)
        {
            return getDateTime(navigator, false, name, defaultValue, null);
        }

        public static DateTime GetAttributeDateTime(XPathNavigator navigator, string name, DateTime defaultValue, List<string> messages)
        {
            return getDateTime(navigator, false, name, defaultValue, messages);
        }

        /// <summary>
        /// Takes no default: a missing attribute yields Guid.Empty, the same value an empty
        /// attribute gives.
        /// </summary>
        public static Guid GetAttributeGuid(XPathNavigator navigator, string name)
        {
            return getGuid(navigator, false, name, null);
        }

        public static Guid GetAttributeGuid(XPathNavigator navigator, string name, List<string> messages)
        {
            return getGuid(navigator, false, name, messages);
        }


        /// <summary>
        /// Decodes the escaped form, so an element whose text is the two characters \0 reads back
        /// as null and each literal \n becomes CRLF; a missing element returns defaultValue after
        /// it too goes through FromSafeString.
        /// </summary>
        public static string GetElementString(XPathNavigator navigator, string name, string defaultValue)
        {
            return FromSafeString(getString(navigator, true, name, defaultValue, null));
        }

        public static string GetElementString(XPathNavigator navigator, string name, string defaultValue, List<string> messages)
        {
            return FromSafeString(getString(navigator, true, name, defaultValue, messages));
        }

        public static bool GetElementBool(XPathNavigator navigator, string name, bool defaultValue)
        {
            return getBool(navigator, true, name, defaultValue, null);
        }

        public static bool GetElementBool(XPathNavigator navigator, string name, bool defaultValue, List<string> messages)
        {
            return getBool(navigator, true, name, defaultValue, messages);
        }

        public static int GetElementInt(XPathNavigator navigator, string name, int defaultValue)
        {
            return getInt(navigator, true, name, defaultValue, null);
        }

        public static int GetElementInt(XPathNavigator navigator, string name, int defaultValue, List<string> messages)
        {
            return getInt(navigator, true, name, defaultValue, messages);
        }

        public static float GetElementFloat(XPathNavigator navigator, string name, float defaultValue)
        {
            return getFloat(navigator, true, name, defaultValue, null);
        }

        public static float GetElementFloat(XPathNavigator navigator, string name, float defaultValue, List<string> messages)
        {
            return getFloat(navigator, true, name, defaultValue, messages);
        }

        public static object GetElementEnum(XPathNavigator navigator, string name, object defaultValue, Type enumeratedType)
        {
            return getEnum(navigator, true, name, defaultValue, enumeratedType, null);
        }

        /// <summary>
        /// T's struct and IConvertible constraints do not limit it to enums, so the runtime check
        /// does; the default is boxed for getEnum and the result is unboxed back to T.
        /// </summary>
        public static T GetElementEnum<T>(XPathNavigator navigator, string name, T defaultValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            return (T)getEnum(navigator, true, name, defaultValue, typeof(T), null);
        }

        public static object GetElementEnum(XPathNavigator navigator, string name, object defaultValue, Type enumeratedType, List<string> messages)
        {
            return getEnum(navigator, true, name, defaultValue, enumeratedType, messages);
        }

        public static TimeSpan GetElementTimeSpan(XPathNavigator navigator, string name, TimeSpan defaultValue)
        {
            return getTimeSpan(navigator, true, name, defaultValue, null);
        }

        public static TimeSpan GetElementTimeSpan(XPathNavigator navigator, string name, TimeSpan defaultValue, List<string> messages)
        {
            return getTimeSpan(navigator, true, name, defaultValue, messages);
        }

        public static DateTime GetElementDateTime(XPathNavigator navigator, string name, DateTime defaultValue)
        {
            return getDateTime(navigator, true, name, defaultValue, null);
        }

        public static DateTime GetElementDateTime(XPathNavigator navigator, string name, DateTime defaultValue, List<string> messages)
        {
            return getDateTime(navigator, true, name, defaultValue, messages);
        }

        public static Guid GetElementGuid(XPathNavigator navigator, string name)
        {
            return getGuid(navigator, true, name, null);
        }

        public static Guid GetElementGuid(XPathNavigator navigator, string name, List<string> messages)
        {
            return getGuid(navigator, true, name, messages);
        }


        /// <summary>
        /// All readers share this shape: name is inserted into the XPath as is, so it may itself be
        /// a relative path such as "settings/port", and only the first match is used when several
        /// nodes match.
        /// </summary>
        private static string getString(XPathNavigator navigator, bool isElement, string name, string defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // Current.Value of an element is its whole text content, including the text of nested
            // elements.
            if (xPathNodeIterator.MoveNext())
                return xPathNodeIterator.Current.Value;
            else
            {
                if (messages != null)
                {
                    // Line info needs a navigator that implements IXmlLineInfo, otherwise this
                    // cast throws InvalidCastException; the same holds in every reader below.
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static bool getBool(XPathNavigator navigator, bool isElement, string name, bool defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // ValueAsBoolean follows XML Schema boolean, accepting true, false, 1 and 0; other
            // text such as yes throws instead of falling back to the default.
            if (xPathNodeIterator.MoveNext())
                return xPathNodeIterator.Current.ValueAsBoolean;
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static int getInt(XPathNavigator navigator, bool isElement, string name, int defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // ValueAsInt parses with XML Schema rules, so "42" works but "4,2" or "42.0" throw a
            // FormatException rather than returning the default.
            if (xPathNodeIterator.MoveNext())
                return xPathNodeIterator.Current.ValueAsInt;
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static float getFloat(XPathNavigator navigator, bool isElement, string name, float defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // The text is read as a double and narrowed, so "0.1" becomes the nearest float and
            // values beyond float range become infinity.
            if (xPathNodeIterator.MoveNext())
                return (float)xPathNodeIterator.Current.ValueAsDouble;
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static TimeSpan getTimeSpan(XPathNavigator navigator, bool isElement, string name, TimeSpan defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // XmlConvert.ToTimeSpan expects an xs:duration such as PT1H30M; a TimeSpan.ToString
            // form like 01:30:00 throws.
            if (xPathNodeIterator.MoveNext())
                return XmlConvert.ToTimeSpan(xPathNodeIterator.Current.Value);
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static DateTime getDateTime(XPathNavigator navigator, bool isElement, string name, DateTime defaultValue, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // Local mode converts a value carrying a UTC designator or offset into local time, so
            // the returned DateTime is local.
            if (xPathNodeIterator.MoveNext())
                return XmlConvert.ToDateTime(xPathNodeIterator.Current.Value, XmlDateTimeSerializationMode.Local);
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static object getEnum(XPathNavigator navigator, bool isElement, string name, object defaultValue, Type enumeratedType, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            // Parsing ignores case, so "warning" matches Warning, and a numeric string parses to
            // that underlying value even if no member has it; an unknown name throws.
            if (xPathNodeIterator.MoveNext())
                return Enum.Parse(enumeratedType, xPathNodeIterator.Current.Value, true);
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return defaultValue;
            }
        }

        private static Guid getGuid(XPathNavigator navigator, bool isElement, string name, List<string> messages)
        {
            string path = string.Format("{0}{1}", isElement ? "./" : "./@", name);
            XPathNodeIterator xPathNodeIterator = navigator.Select(path);

            if (xPathNodeIterator.MoveNext())
            {
                string guidStr = xPathNodeIterator.Current.Value;
                // Empty text gives Guid.Empty like a missing node, while malformed text throws a
                // FormatException from the Guid constructor.
                return string.IsNullOrEmpty(guidStr) ? Guid.Empty : new Guid(guidStr);
            }
            else
            {
                if (messages != null)
                {
                    IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
                    messages.Add(string.Format("{0} missing a \"{1}\" {2} at line {3}:{4}.", GetCurrentXPath(navigator), name, isElement ? "element" : "attribute", lineInfo.LineNumber, lineInfo.LinePosition));
                }

                return Guid.Empty;
            }
        }



        /// <summary>
        /// Inverse of ToSafeString: the marker \0, compared case-insensitively, stands for null,
        /// and each literal backslash-n pair becomes CRLF, e.g. line1\nline2 becomes line1, CRLF,
        /// line2.
        /// </summary>
        public static string FromSafeString(string value)
        {
            if (value == null)
                return null;
            if (value.ToLower().Equals(@"\0"))
                return null;

            return value.Replace(@"\n", "\r\n");
        }

        /// <summary>
        /// Escapes a string onto one line: null becomes the two-character marker \0, CRLF and
        /// vertical tabs become LF, leading and trailing LFs are trimmed, and the remaining LFs are
        /// written as backslash-n. For example CRLF, "a", CRLF, "b", LF becomes a\nb, which
        /// FromSafeString reads back as "a", CRLF, "b", so outer line breaks do not survive the
        /// round trip.
        /// </summary>
        public static string ToSafeString(string value)
        {
            if (value == null)
                return @"\0";

            value = value.Replace("\r\n", "\n");
            // Normalizing first means the trim and the final Replace deal with LF alone; a lone CR
            // is left as it is.
            value = value.Replace("\v", "\n");

            char[] trimChars = new char[] { '\n' };
            value = value.TrimStart(trimChars);
            value = value.TrimEnd(trimChars);

            value = value.Replace("\n", @"\n");

            return value;
        }

        /// <summary>
        /// Clones the navigator so the caller's position is untouched, then prepends each
        /// ancestor's name up to the root. The root's local name is empty, so an element item
        /// inside config yields "/config/item"; attributes appear by name without @, and no
        /// position indexes are added, so sibling elements of the same name give the same path.
        /// </summary>
        public static string GetCurrentXPath(XPathNavigator pathNavigator)
        {
            XPathNavigator temp = pathNavigator.Clone();
            string returnVal = temp.LocalName;

            while (temp.MoveToParent())
                returnVal = string.Format("{0}{1}{2}", temp.LocalName, "/", returnVal);

            return returnVal;
        }

        public static void AddMessage(XPathNavigator navigator, string error, List<string> messages)
        {
            IXmlLineInfo lineInfo = (IXmlLineInfo)navigator;
            messages.Add(string.Format("Error in {0} at line {1}:{2}: {3}.", XmlUtils.GetCurrentXPath(navigator), lineInfo.LineNumber, lineInfo.LinePosition, error));
        }

        /// <summary>
        /// Parses with the invariant culture's date format, the counterpart to ExportDateTime.
        /// </summary>
        public static DateTime ParseDateTime(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture.DateTimeFormat);
        }

        public static string ExportDateTime(DateTime dateTimeValue)
        {
            // Uses the invariant culture's general pattern, MM/dd/yyyy HH:mm:ss, so fractional
            // seconds and the DateTime Kind are not kept when ParseDateTime reads the text back.
            return dateTimeValue.ToString(CultureInfo.InvariantCulture.DateTimeFormat);
        }
    }
}
