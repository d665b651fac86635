using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Stores a history of session notes. Used for AAR reports to include notes taken during the scenario run.
    /// </summary>
    public class ObservationHistory
    {
        /// <summary>
        /// Unlike the chat history, there is no lock here (see the note on history).
        /// </summary>
        public void AddObservation(string login, string displayName, string text, DateTime timestamp)
        {
            history.Add(new ObservationEntry(login, displayName, text, timestamp));
        }

        public void AddObservation(string login, string displayName, string text)
        {
            history.Add(new ObservationEntry(login, displayName, text));
        }

        /// <summary>
        /// Function for converting the string into a view readable rtf format.
        /// </summary>
        public string GenerateRichTextCode()
        {
            var richTextCode = new StringBuilder();
            richTextCode.Append(@"{\rtf1\ansi");

            richTextCode.Append(@"\deff0{\fonttbl{\f0\fnil\fcharset0 Segoe UI;}}");

            richTextCode.Append(@"{\colortbl ;\red120\green120\blue120;\red0\green0\blue0;\red0\green0\blue255;}");

            // Starting at MinValue gives the first entry a header, unless it is stamped in the
            // minute after midnight: MinValue's time of day also floors to minute 0.
            var previousEntryTime = DateTime.MinValue;
            for (int i = 0; i < history.Count; i++)
            {
                var entry = history[i];
                richTextCode.Append(entry.GenerateRichTextCode(previousEntryTime));
                // Only consecutive entries are grouped, so notes from the same minute share a
                // header only if SortHistory has run first.
                previousEntryTime = entry.TimeStamp;
            }

            // RTF file must end with \par
            richTextCode.Append(@"\par" + "\r\n}");

            return richTextCode.ToString();
        }

        /// <summary>
        /// place all observations in the correct time order, which keeps all the minutes together
        /// </summary>
        public void SortHistory()
        {
            // OrderBy is stable, so equal timestamps keep the order they were added in. This
            // assigns a new list, and any reference to the old list no longer sees changes.
            history = history.OrderBy(o => o.TimeStamp).ToList();
        }

        public void Clear()
        {
            history.Clear();
        }

        /// <summary>
        /// Don't access this field directly! history is used by ObservationDialog.
        /// We cannot use synchronized access as we do with iminstructor chat history window
        /// because observation window has it own communication system (serializing updates via a file)
        /// that works very different from how the iminstructor works.
        /// </summary>
        public List<ObservationEntry> history = new List<ObservationEntry>();
    }

    public class ObservationEntry
    {
        public string Login, Text, DisplayName;
        public DateTime TimeStamp;

        /// <summary>
        /// The timestamp is UTC and is converted to local time only for display.
        /// </summary>
        public ObservationEntry(string login, string displayName, string text) : this (login, displayName, text, DateTime.UtcNow)
        {
        }

        public ObservationEntry(string login, string displayName, string text, DateTime timestamp)
        {
            Login = login;
            Text = text;
            TimeStamp = timestamp;
            DisplayName = displayName;
        }

        /// <summary>
        /// Function for converting the string into a view readable rtf format.
        /// </summary>
        public string GenerateRichTextCode(DateTime previousEntryTime)
        {
            string text = RtfUtils.RtfEscape(Text);

            // Only the minute of the time of day is compared, not the date. For example, 10:15:05
            // and 10:15:50 both give 615, so the second note is shown as a bullet with no header.
            if(Math.Floor(previousEntryTime.TimeOfDay.TotalMinutes) != Math.Floor(TimeStamp.TimeOfDay.TotalMinutes))
            {
                return string.Format("\\cf1\\fs20 Notes taken by {0} at {1}:\\fs20 \\cf2\\par \\cf1\\bullet\\cf3  {2}\\par \r\n" + @"\fs5\par", DisplayName, TimeUtils.GetTimeDisplayString(TimeStamp.ToLocalTime()), text);
            }
            return string.Format("\\cf1\\fs20\\bullet\\cf3  {0}\\par \r\n" + @"\fs5\par", text);
        }
    }
}
