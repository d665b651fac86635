/*
 * Holds the result of scanning a plugin directory: the DLL paths found usable and the warnings
 * collected on the way. It is marked serializable and replaces null inputs with empty lists, so
 * readers can enumerate both lists without null checks.
 */
using R3.Avalanche.Plugin;
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Plugin
{
    [Serializable]
    class PluginDirectoryData
    {
        #region Properties
        public List<string> ValidDllFiles {
            get; private set;
        }
        public List<string> PluginLoadWarnings
        {
            get; private set;
        }
        #endregion
        public PluginDirectoryData(List<string> dllFiles, List<string> warningMessages)
        {
            ValidDllFiles = dllFiles ?? new List<string>();
            PluginLoadWarnings = warningMessages ?? new List<string>();
        }
    }
}
