/*
 * Wraps one release for display, giving its version as text and its notes fetched through
 * UpdateSystem with a few markup wrappers removed.
 */
using Squirrel;
using R3.Avalanche.Client.Common;
    
namespace AvalancheLauncherDLL
{
    public class SoftwareUpdateViewModel : ViewModelBase
    {
        private readonly UpdateSystem _updateSystem;
        private readonly ReleaseEntry _release;

        public SoftwareUpdateViewModel(UpdateSystem updateSystem, ReleaseEntry release)
        {
            _updateSystem = updateSystem;
            _release = release;
        }

        public string VersionText => _release.Version.ToString();

        public string ReleaseNotes
        {
            // This is a quick hack, could be better handled by extracting a minimal markdown parser/renderer.
            get
            {
                // Only these four literal markers are removed; other tags stay, and the notes are
                // fetched again on every read.
                return _updateSystem.GetReleaseNotes(_release).Replace("<![CDATA[","").Replace("]]>", "").Replace("<p>", "").Replace("</p>", "");
                }
        }
    }
}
