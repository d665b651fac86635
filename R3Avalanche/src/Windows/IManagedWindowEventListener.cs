namespace R3.Avalanche.Windows
{
    /// <summary>
    /// Interface used to manage setting and unsetting
    /// wndProc event handlers on managed forms.
    /// </summary>
    public interface IManagedWindowEventListener
    {
        void RegisterForm(IManagedForm form);
        void UnregisterForm(IManagedForm form);

        /// <summary>
        /// Both are passed by reference, so a listener can change the message or mark it handled.
        /// </summary>
        void HandleWndProcEvent(IManagedForm sender, ref WindowMessageData m, ref bool isHandled);
    }
}
