/*
 * Describes a zoom level by a display name, the number of seconds it spans, a major tick interval
 * and a snap step. It also provides a default table of levels.
 */
namespace R3.Avalanche.Types
{
    public class TimelineZoomUnit
	{
		public TimelineZoomUnit(string unitName, int numSeconds, int majorTickInterval, int snapSeconds)
		{
			UnitName = unitName;
			NumSeconds = numSeconds;
			MajorTickInterval = majorTickInterval;
			SnapSeconds = snapSeconds;
		}

		public string UnitName { get; set; }
		public int NumSeconds { get; set; }
		public int MajorTickInterval { get; set; }
		public int SnapSeconds { get; set; }
		/// <summary>
		/// Entries rise by NumSeconds from 1 to 3600, and each SnapSeconds is at most its
		/// NumSeconds; for example, the One Minute entry spans 60 seconds with a snap of 10. The
		/// array and its entries are writable, so a change here is seen by every user of the table.
		/// </summary>
		public static TimelineZoomUnit[] DEFAULT_ZOOM_UNITS = new TimelineZoomUnit[]
			{
				new TimelineZoomUnit("One Second",        1, 5, 1),				
				new TimelineZoomUnit("Two Second",        2, 5, 1),				
				new TimelineZoomUnit("Five Seconds",      5, 4, 1),
				new TimelineZoomUnit("Ten Seconds",      10, 6, 2),
				new TimelineZoomUnit("Twenty Seconds",   20, 3, 5),
				new TimelineZoomUnit("Thirty Seconds",   30, 4, 5),
				new TimelineZoomUnit("One Minute",       60, 2, 10),
				new TimelineZoomUnit("Two Minutes",      120, 2, 20),
				new TimelineZoomUnit("Five Minutes",     300, 2, 30),
				new TimelineZoomUnit("Ten Minutes",      600, 3, 60),
				new TimelineZoomUnit("Twenty Minutes",   1200, 3, 60),
				new TimelineZoomUnit("Thirty Minutes",   1800, 4, 60),
				new TimelineZoomUnit("One Hour",         3600, 2, 600),
			};
	}
}
