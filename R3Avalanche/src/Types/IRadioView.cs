/*
 * Declares a radio view that exposes its handler delegates and attaches to, then detaches from, a
 * model and presenter.
 */
namespace R3.Avalanche.Types
{
    public interface IRadioView
    {
        SubscribedChannelsChangedHandler SubscribedChannelsChangedHandler { get; }
        TransmittingChangedHandler TransmittingChangedHandler { get; }
        void AttachToModelAndPresenter(IRadioModel model, IRadioPresenter presenter);
        void DetachFromModelAndPresenter();
    }
}
