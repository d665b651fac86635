using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A delegate taking a single boolean argument
    /// </summary>
    public delegate void BoolArgDelegate(bool arg);

    /// <summary>
    /// Handler for a call summary
    /// </summary>
    public delegate void CallSummaryHandler(string title, string summary);

    /// <summary>
    /// Handler for a change of the subscribers of each camera source
    /// </summary>
    public delegate void CameraSourceChangedEventHandler(Dictionary<string, string[]> subscribersLoginPerSourceLogin);

    /// <summary>
    /// Handler for the camera group chat being enabled or disabled
    /// </summary>
    public delegate void CameraSourceGroupChatChangedEventHandler(bool enabled);

    /// <summary>
    /// Handler for a change of the subscribers of a channel
    /// </summary>
    public delegate void ChannelSubscriptionChangedHandler(string channelId, string[] subscribers);

    /// <summary>
    /// Handler for an update of the subscribers of a channel
    /// </summary>
    public delegate void ChannelSubscriptionUpdateHandler(string channelId, string[] subscribers);

    /// <summary>
    /// Called when a commit has finished
    /// </summary>
    public delegate void CommitFinishedCallbackHandler(bool success, List<string> changeDescriptions);

    /// <summary>
    /// Approves or declines a connection to the target login
    /// </summary>
    public delegate bool ConnectionApprovalHandler(string targetLogin);

    /// <summary>
    /// Handler for a change of the exercise state
    /// </summary>
    public delegate void ExerciseStatePropertyChangedEventHandler(ExerciseState exerciseState);
}
