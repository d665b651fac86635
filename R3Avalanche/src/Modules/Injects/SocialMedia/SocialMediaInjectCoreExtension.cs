/*
 * An Autofac module that plugs the social media inject into the designer, registering its palette
 * item and its validation support as singletons keyed by the inject type's name.
 */
using Autofac;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Modules.Injects.SocialMedia
{
    public class SocialMediaInjectCoreExtension :
        Module, IScenarioInjectExtension
    {
        public ScenarioEventType InjectKey
        {
            get { return ScenarioEventType.SocialMedia; }
        }

        protected override void Load(ContainerBuilder builder)
        {
            // The enum name, SocialMedia, is the key under which both services must be resolved.
            string scenarioEventKey = InjectKey.ToString();

            builder.RegisterType<SocialMediaInjectPaletteItem>()
                .Keyed<IDesignerPaletteItem>(scenarioEventKey)
                .SingleInstance();

            builder.RegisterType<SocialMediaInjectSupport>()
                .Keyed<IScenarioInjectSupport>(scenarioEventKey)
                .SingleInstance();
        }
    }
}
