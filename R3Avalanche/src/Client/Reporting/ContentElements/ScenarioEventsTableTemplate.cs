/*
 * Builds an EVENTS table with four string columns from the exercise details. Each detail can add a
 * scenario event row, a player action row, or both, timestamped from the exercise date plus the
 * detail's offset. ShouldIncludeSubmissionInReport filters out screenshot, monitoring and
 * recording submission types. An empty result gets one placeholder row instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using R3.Avalanche.Reporting;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Reporting.ContentElements
{
    class ScenarioEventsTableTemplate : ITableContentTemplate
    {
        public string FieldName
        {
            get { return "EVENTS"; }
        }

        public string Description
        {
            get { return "Inserts a table of scenario events (injects) and the time they were released."; }
        }

        public IEnumerable<string> AvailableColumns {
            get { return new List<string>() { "DATE", "TIME", "TYPE", "EVENT" };  }
        }

        public DataTable GetDataTable(IReportDataProvider dataProvider)
        {
            var toReturn = new DataTable("EVENTS");
            foreach (var column in this.AvailableColumns)
            {
                toReturn.Columns.Add(column, typeof(string));
            }

            foreach (var e in dataProvider.DetailsOfExercise)
            {
                // Example: an ExerciseDate of 09:00 plus 5400 seconds gives 10:30, shown as "1030"
                // by the 24-hour "HHmm" format.
                var date = dataProvider.ExerciseDate + TimeSpan.FromSeconds(e.TimeInSeconds);

                // The two checks are independent, so a detail with both an event and a qualifying
                // submission gives two rows with the same time, the event first.
                if (e.ScenarioEvent != null)
                {
                    toReturn.Rows.Add(date.ToShortDateString(),
                                     date.ToString("HHmm"),
                                     "Scenario Event",
                                     e.ScenarioEvent.FullPreviewText);
                }

                if (e.UserSubmission != null && e.UserSubmission.Synopsis != null &&
                    ShouldIncludeSubmissionInReport(e.UserSubmission))
                {
                    toReturn.Rows.Add(date.ToShortDateString(),
                                     date.ToString("HHmm"),
                                     "Player Action",
                                     e.UserSubmission.Synopsis);
                }
            }

            // Unlike the acronym table, this table is never empty or null. The N/A row fills all
            // four columns.
            if (toReturn.Rows.Count == 0)
            {
                toReturn.Rows.Add("N/A",
                                 "N/A",
                                 "Empty Exercise",
                                 "No events were recorded for this exercise");
            }
            return toReturn;
        }

        /// <summary>
        /// The is checks also match subclasses, so every type derived from
        /// UserMonitoringSubmissionBase is excluded. Any submission type not listed here is
        /// included.
        /// </summary>
        public static bool ShouldIncludeSubmissionInReport(IUserSubmission submission)
        {
            if (submission is ScreenshotSubmission || submission is UserMonitoringSubmissionBase ||
             submission is AudioConferenceRecordingSubmission || submission is AudioBookmarkSubmission || submission is WhiteboardRecordingSubmission)
            {
                return false;
            }
            return true;
        }
    }
}
