/*
 * String key constants for call originator and call participant entries.
 */
namespace R3.Avalanche.Types {
    public class SubmissionDetailItem {
        public const string CallOriginator = @"CallOriginator";
        public const string CallParticipants = @"CallParticipants";
    }
}
