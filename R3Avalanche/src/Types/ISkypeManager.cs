using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Detail an interface representing the new simple skype integration provided by SkypeIntegrator.
	/// This hides the close coupling found between SkypeManager and the dependent classes.
	/// </summary>
	public interface ISkypeManager
	{
		void Start();
		void Stop();
		bool Mute { get; set; }
		bool IsStarted { get; }
		bool ICreateConference { get; set; }
		SkypeManagerStatus Status { get; }
		bool SilentMode { get; set; }
		bool IsSkypeExists { get; }
		event EventHandler OnStatusChanged;
		/// <summary>
		/// Declared here instead of inheriting IDisposable, so a using statement cannot take a
		/// variable of this interface type.
		/// </summary>
		void Dispose();
		void SetConferenceUsers(Set<string> conferenceLogin);
		void StartRecording(string recordingFile);
		void StopRecording();
		void ClearConferenceLogins();
	}
}
