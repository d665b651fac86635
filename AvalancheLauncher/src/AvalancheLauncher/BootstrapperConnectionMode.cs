/*
 * Whether the launcher connects through the cloud or directly to a server.
 */
namespace AvalancheLauncher
{
    public enum BootstrapperConnectionMode
    {
        Cloud,
        Server
    };
}
