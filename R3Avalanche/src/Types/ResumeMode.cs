/*
 * Tells whether a resume restarts everything or only playback.
 */
namespace R3.Avalanche.Types
{
	public enum ResumeMode
	{
		All,
		PlaybackOnly
	}
}
