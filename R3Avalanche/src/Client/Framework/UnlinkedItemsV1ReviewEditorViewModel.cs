/*
 * Reuses the capability review view model for observations that are not linked to any capability,
 * binding it to ScenarioCapabilityV1.NullCapability. ShouldShow reports whether the controller has
 * any unlinked observation items.
 */
using Autofac;
using R3.Avalanche.Framework;

namespace R3.Avalanche.Client.Framework
{
    public class UnlinkedItemsV1ReviewEditorViewModel
        : ScenarioCapabilityV1ReviewEditorViewModel
    {
        public UnlinkedItemsV1ReviewEditorViewModel(ILifetimeScope lifetimeScope,
                                                    IExerciseFramework exerciseFramework,
                                                    Modules.ObjectivesV1.ObjectivesV1ReviewController controller)
            : base(lifetimeScope, exerciseFramework, controller, ScenarioCapabilityV1.NullCapability)
        {
        }

        public bool ShouldShow
        {
            get { return _controller.HasUnlinkedObservationItems; }
        }
    }
}
