/*
 * Associates app windows with integer task ids and answers per-task lookups. It keeps a WinForms
 * Padding for each user screen index and raises WindowManagerEvents, while Start and Stop bracket
 * its operation.
 */
using R3.Avalanche.Plugin;
using System.Windows.Forms;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
    public interface IAppWindowManager
    {
        void RegisterWindow(int task_id, IAppWindow window);
        void UnregisterWindow(IAppWindow window);
        bool IsWindowRegistered(IAppWindow window);
        IAppWindow[] GetWindowsForTask(int task_id);
        
        void SetReservedScreenPadding(int user_screen_index, Padding padding);
        Padding GetReservedScreenPadding(int user_screen_index);
        
        event AppWindowManagerEventHandler WindowManagerEvents;

        void Start();
        void Stop();
    }
}
