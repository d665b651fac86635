/*
 * Holds the outcome of one scenario duplication request, tied to the caller's request id. It
 * starts as ScenarioKey.None with no exception; Succeed stores the new key, Failed stores the
 * exception, and the two flags read those fields.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This is a class that can be used over our wire remoting interface
	/// </summary>
    [Serializable]
    public class ScenarioDuplicationResult
    {
        public ScenarioKey NewScenarioKey { get; private set; }

        public Exception FailedException { get; private set; }

        public Guid RequestId { get; private set; }

        public ScenarioDuplicationResult(Guid requestId)
        {
            RequestId = requestId;
            NewScenarioKey = ScenarioKey.None;
        }

        public bool IsFailed
        {
            get
            {
                return FailedException != null;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                // A key equal to None, that is (-1, -1), counts as not successful even after
                // Succeed.
                return NewScenarioKey != ScenarioKey.None;
            }
        }

        public void Succeed(ScenarioKey scenarioKey)
        {
            NewScenarioKey = scenarioKey;
        }

        public void Failed(Exception failedException)
        {
            FailedException = failedException;
        }
    }


}
