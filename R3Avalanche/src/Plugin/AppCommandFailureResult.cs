using System;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// The failure carries only a message. The caller is expected to log it rather than treat it as
    /// an exception.
    /// </summary>
    [Serializable]
    /// <summary>
    /// A failure result is returned by app commands that fail to do their work silently.
    /// </summary>
    /// <see cref="IAppCommandResult"/>
    public class AppCommandFailureResult : IAppCommandResult
    {
        private string warningMessageToBeLogged;

        public AppCommandFailureResult(string warningMessageToBeLogged)
        {
            this.warningMessageToBeLogged = warningMessageToBeLogged;
        }

        public string WarningMessageToBeLogged
        {
            get { return warningMessageToBeLogged; }
        }
    }
}
