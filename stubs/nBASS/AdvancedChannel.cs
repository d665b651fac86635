// Stand-in for nBASS (nBASS.dll), which is not served. Written from its one caller in R3Avalanche
// (Types/SoundStarterMethod.cs), which only passes the channel on: a sound stream that is silent here.
namespace nBASS
{
    /// <summary>
    /// A sound stream of the BASS library; this stand-in plays nothing.
    /// </summary>
    public class AdvancedChannel
    {
    }
}
