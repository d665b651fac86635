/*
 * Plain data holder pairing a timeline time in seconds with the text shown in a track popup.
 */
namespace R3.Avalanche.Timeline
{
	public class TrackPopupHint
	{
		public double TimeInSeconds { get; set; }

		public string HintText { get; set; }


		public TrackPopupHint(double timeInSeconds, string hintText)
		{
			TimeInSeconds = timeInSeconds;
			HintText = hintText;
		}
	}
}
