/*
 * Callback that starts a sound by id on an nBASS channel, optionally looping.
 */
using nBASS;

namespace R3.Avalanche.Types
{
    public delegate void SoundStarterMethod(string soundId, AdvancedChannel stream, bool loop);
}
