/*
 * Helpers that turn a cloud service status into display text through a caller-supplied converter,
 * and that decide whether a service state counts as closed.
 */
using System;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud
{
    public static class CloudLogicUtils
    {
        public static string GetServiceMessage(CloudServiceStatus status, Func<CloudMessageConstants, string> cloudMessageConverter)
        {
            try
            {
                if (status.State != CloudServiceState.CustomInitialisation)
                {
                    // The match on the constant name ignores case; an unknown name, a null message
                    // or a converter that throws is caught below, and the raw message is returned
                    // instead.
                    var cloudMessageConstants = (CloudMessageConstants)Enum.Parse(typeof(CloudMessageConstants), status.StatusMessage, true);
                    return cloudMessageConverter(cloudMessageConstants);
                }
            }
            catch (Exception)
            {
                //noop
            }

            return status.StatusMessage;
        }

        public static bool IsServiceClosed(CloudServiceState state)
        {
            return state == CloudServiceState.Terminated ||
                   state == CloudServiceState.Aborted;
        }
    }
}
