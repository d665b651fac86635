/*
 * Specializes the scenario element editor to a single SessionCompetencies item.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface ISessionCompetenciesEditor : IScenarioElementGuiEditor
  {
    SessionCompetencies Item { get; set; }
  }
}
