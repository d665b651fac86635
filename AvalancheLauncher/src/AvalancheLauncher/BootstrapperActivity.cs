/*
 * States the bootstrapper moves through, from login entry and downloading to the login outcome.
 */
namespace AvalancheLauncher
{
    public enum BootstrapperActivity
    {
        AwaitingLoginDetails,
        Downloading,
        InstallingDownload,
        Connecting,
        LoggingIn,
        LoginSucceeded,
        LoginFailed,
        AnotherAppInstanceRunning,
        CreateAccount
    };
}
