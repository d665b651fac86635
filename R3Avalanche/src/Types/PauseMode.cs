/*
 * Tells whether a pause stops everything or only the recording.
 */
namespace R3.Avalanche.Types
{
	public enum PauseMode
	{
		All,
		RecordingOnly
	}
}
