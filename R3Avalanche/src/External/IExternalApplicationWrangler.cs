using R3.Avalanche.Client;
using R3.Avalanche.Types;
namespace R3.Avalanche.External
{
    /// <summary>
    /// Also an ISessionSimpleStateListener, so it receives simulation state notifications.
    /// AttachToSession binds it to a session, and DetachFromSession frees the session resources.
    /// </summary>
    public interface IExternalApplicationWrangler : IDeferredDataItemSource, ISessionSimpleStateListener
    {

		/// <summary>
		///  Attach the wrangler to a specific session
		/// </summary>
        void AttachToSession(ISessionStateLookup session_info, IClientSystem clientSystem, IUploadManager submission_manager);
		/// <summary>
		/// Free up any session resources
		/// </summary>
		void DetachFromSession();
		/// <summary>
		/// Send command to external application.
		/// </summary>
		void SendCommand(string commandName, string commandArguments);
    }


}
