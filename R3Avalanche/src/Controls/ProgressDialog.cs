using System;
using System.Threading;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// Runs a ProgressAction on a worker thread while a ProgressWindow shows its message and
    /// progress. Success and Failure results are then shown to the user in a message box; the
    /// silent ones are not. With allow_cancel, closing the window asks the action to stop through
    /// IsCancelled; without it, the window cannot be closed until the action returns.
    /// </summary>
    public static class ProgressDialog
    {
        /// <summary>
        /// Shows the window without blocking the caller.
        /// </summary>
        public static void Execute(ProgressAction action, IWin32Window owner, string message, string title, bool allow_cancel = false)
        {
            var display = new ProgressWindowDisplay(message, title, allow_cancel);
            display.Window.Show(owner);
            display.Start(action, owner);
        }

        /// <summary>
        /// Shows the window modally and returns the action's result once it has finished.
        /// </summary>
        public static ProgressActionResult ExecuteAndBlock(ProgressAction action, IWin32Window owner, string message, string title, bool allow_cancel = false)
        {
            var display = new ProgressWindowDisplay(message, title, allow_cancel);
            display.Window.Shown += (sender, args) => display.Start(action, owner);
            display.Window.ShowDialog(owner);
            return display.Result;
        }

        private static void showResult(ProgressActionResult result, IWin32Window owner)
        {
            if (result.ResultType == ProgressActionResultType.Success)
            {
                MessageBox.Show(owner, result.Message, result.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (result.ResultType == ProgressActionResultType.Failure)
            {
                MessageBox.Show(owner, result.Message, result.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private class ProgressWindowDisplay : IProgressActionDisplay
        {
            public readonly ProgressWindow Window;
            public ProgressActionResult Result;
            private readonly bool allowCancel;
            private volatile bool isCancelled;
            private volatile bool isFinished;

            public ProgressWindowDisplay(string message, string title, bool allowCancel)
            {
                this.allowCancel = allowCancel;
                Window = new ProgressWindow();
                Window.Text = title;
                Window.ProgressText = message;
                Window.ProgressPercentage = -1;
                Window.FormClosing += handleFormClosing;
            }

            public bool IsCancelled
            {
                get { return isCancelled; }
            }

            public void Start(ProgressAction action, IWin32Window owner)
            {
                var worker = new Thread(() =>
                {
                    ProgressActionResult result;
                    try
                    {
                        result = action(this);
                    }
                    catch (Exception ex)
                    {
                        result = new ProgressActionResult(ProgressActionResultType.Failure, Window.Text, ex.Message);
                    }
                    Result = result;
                    isFinished = true;
                    onWindowThread(() =>
                    {
                        Window.Close();
                        if (result != null) showResult(result, owner);
                    });
                });
                worker.IsBackground = true;
                worker.Start();
            }

            public void SetProgress(float progress)
            {
                onWindowThread(() => Window.ProgressPercentage = progress);
            }

            public void SetMessageText(string text)
            {
                onWindowThread(() => Window.ProgressText = text);
            }

            private void handleFormClosing(object sender, FormClosingEventArgs e)
            {
                if (isFinished) return;
                if (allowCancel)
                {
                    isCancelled = true;
                }
                // The window stays until the action has returned.
                e.Cancel = true;
            }

            private void onWindowThread(Action action)
            {
                if (Window.IsDisposed) return;
                if (Window.InvokeRequired)
                {
                    Window.BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
        }
    }
}
