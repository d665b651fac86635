using R3.Avalanche.Types;

namespace R3.Avalanche.Modules.Injects.SocialMedia
{
    /// <summary>
    /// The designer's palette entry that adds a social-media inject to the timeline.
    /// </summary>
    public class SocialMediaInjectPaletteItem : PaletteItemModel, IDesignerPaletteItem
    {
        public SocialMediaInjectPaletteItem()
        {
            TemplateName = "Social Media";
            PopupTitle = "Social Media Inject";
            PopupDescription = "Adds posts on a simulated social network that the participants see during the exercise.";
            SupportsScenarioType = _ => true;
            ItemTemplate = new SocialMediaInjectTemplate(false);
        }
    }

    /// <summary>
    /// Creates a social-media inject on the timeline.
    /// </summary>
    [System.Serializable]
    public class SocialMediaInjectTemplate : ScenarioEventTemplate
    {
        public SocialMediaInjectTemplate(bool speakSynopsis)
            : base(speakSynopsis, ScenarioEventType.SocialMedia)
        {
        }
    }
}
