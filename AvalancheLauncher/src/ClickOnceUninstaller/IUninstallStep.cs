/*
 * Contract for one uninstall step: prepare with removal targets, print diagnostics, execute, then
 * dispose.
 */
using System;
using System.Collections.Generic;

namespace ClickOnceUninstaller
{
    public interface IUninstallStep : IDisposable
    {
        void Prepare(List<string> componentsToRemove);

        void PrintDebugInformation();

        void Execute();
    }
}
