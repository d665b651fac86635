namespace R3.Avalanche.Windows
{
    /// <summary>
    /// Managed WndProc event handler.
    /// </summary>
    public delegate void OnWndProcEventHandler(IManagedForm sender, ref WindowMessageData m, ref bool isHandled);
}
