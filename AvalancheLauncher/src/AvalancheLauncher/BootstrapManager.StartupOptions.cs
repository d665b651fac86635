using R3.Avalanche;

namespace AvalancheLauncher
{
    public partial class BootstrapManager
    {
        /// <summary>
        /// Reads the link file named on the command line into StartupOptions, unless options were
        /// already read from it.
        /// </summary>
        internal void processStartupOptions()
        {
            if (_startupOptions != null || _commandLineOptions == null || string.IsNullOrEmpty(_commandLineOptions.LinkFile))
                return;
            _startupOptions = AvalancheStartupOptions.ParseFileByPath(_commandLineOptions.LinkFile);
        }
    }
}
