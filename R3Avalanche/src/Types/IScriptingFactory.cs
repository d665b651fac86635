using System.Collections.Generic;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
  /// <summary>
  /// A concrete implementation of this must also implement IPluginBase and be marked with the SimluationSystemPluginType attribute.
  /// </summary>
  public interface IScriptingFactory : ISimEffectFactory,ISimConditionFactory
  {
    /// <summary>
    /// Commands come from a method but conditions from a property. CreateCondition builds one of
    /// the SupportedSimpleConditions entries.
    /// </summary>
    List<AppCommandInfo> GetSupportedSimpleCommands();
    List<AppConditionInfo> SupportedSimpleConditions { get; }
    ISimCondition CreateCondition(AppConditionInfo simple_condition_info);
	}
}
