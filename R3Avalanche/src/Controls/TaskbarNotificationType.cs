/*
 * Enumerates the taskbar notification kinds; Unknown is the zero default.
 */
namespace R3.Avalanche.Controls
{
	public enum TaskbarNotificationType
	{
		Unknown,
		Enrolment,
		ResumeRejoin
	}
}
