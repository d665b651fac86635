/*
 * Delegate signature for handlers told of a bootstrapper activity transition.
 */
namespace AvalancheLauncher
{
    public delegate void ActivityChangeEventHandler(object source, BootstrapperActivity before, BootstrapperActivity after);
}
