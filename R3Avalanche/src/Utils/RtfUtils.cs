/*
 * Holds three independent helpers: RtfEscape puts a backslash before each brace and backslash so
 * text can go into RTF, NullCredential returns a blank credential for any request, and ClientFonts
 * keeps fixed font objects in static fields. The types share no state and need no call order.
 */
using System;
using System.Drawing;
using System.Net;

namespace R3.Avalanche.Utils
{
    public static class RtfUtils
    {
        public static string RtfEscape(string source)
        {
            return escape(source, new[] { '{', '}', '\\' }, '\\');
        }

        /// <summary>
        /// Inserts escape before each character found in escapeChars. A null source throws, and an
        /// empty one returns empty.
        /// </summary>
        private static string escape(string source, char[] escapeChars, char escape)
        {
            // After an insert at i, the matched character sits at i+1, so the search resumes at
            // i+2 and never escapes it twice. For "a{b}", index 1 gives "a\{b}", and the search
            // from 3 finds '}' at 4, giving "a\{b\}".
            for (int i = source.IndexOfAny(escapeChars); i != -1; i = source.IndexOfAny(escapeChars, i + 2))
            {
                source = source.Insert(i, escape.ToString());
            }
            return source.ToString();
        }
    }
    public class NullCredential : ICredentials
    {
        /// <summary>
        /// Ignores uri and authType and returns a new credential with an empty user name and
        /// password.
        /// </summary>
        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential();
        }
    }
    public class ClientFonts
    {
        public ClientFonts() { }

        /// <summary>
        /// These initializers run once before the class is first used, so all callers share the
        /// same Font instances.
        /// </summary>
        public static Font Tahoma_7pt = new Font("Segoe UI", 7, FontStyle.Regular);
        public static Font Tahoma_7pt_Bold = new Font("Segoe UI", 7, FontStyle.Bold);
        public static Font Tahoma_8pt = new Font("Segoe UI", 8, FontStyle.Regular);
        public static Font Tahoma_8pt_Bold = new Font("Segoe UI", 8, FontStyle.Bold);
        public static Font Tahoma_9pt = new Font("Segoe UI", 9, FontStyle.Regular);
        public static Font Tahoma_9pt_Bold = new Font("Segoe UI", 9, FontStyle.Bold);
        public static Font Tahoma_10pt = new Font("Segoe UI", 10, FontStyle.Regular);
        public static Font Tahoma_10pt_Bold = new Font("Segoe UI", 10, FontStyle.Bold);
        public static Font Tahoma_11pt = new Font("Segoe UI", 11, FontStyle.Regular);
        public static Font Tahoma_11pt_Bold = new Font("Segoe UI", 11, FontStyle.Bold);
        public static Font Tahoma_12pt = new Font("Segoe UI", 12, FontStyle.Regular);
        public static Font Tahoma_12pt_Bold = new Font("Segoe UI", 12, FontStyle.Bold);

        public static Font Arial_7pt = new Font("Arial", 7, FontStyle.Regular);
        public static Font Arial_7pt_Bold = new Font("Arial", 7, FontStyle.Bold);
        public static Font Arial_8pt = new Font("Arial", 8, FontStyle.Regular);
        public static Font Arial_8pt_Bold = new Font("Arial", 8, FontStyle.Bold);
        public static Font Arial_9pt = new Font("Arial", 9, FontStyle.Regular);
        public static Font Arial_9pt_Bold = new Font("Arial", 9, FontStyle.Bold);
        public static Font Arial_10pt = new Font("Arial", 10, FontStyle.Regular);
        public static Font Arial_10pt_Bold = new Font("Arial", 10, FontStyle.Bold);
        public static Font Arial_11pt = new Font("Arial", 11, FontStyle.Regular);
        public static Font Arial_11pt_Bold = new Font("Arial", 11, FontStyle.Bold);

        public static Font WhiteboardFont = new Font("Arial", 20, FontStyle.Bold);
    }
}
