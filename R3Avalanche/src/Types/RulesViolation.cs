/*
 * Holds one rule violation found in a scenario: whether it is critical, the key of the offending
 * element, a short synopsis and optional details.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RulesViolation
    {
        private readonly bool _isCritical;
        private readonly R3.Avalanche.SimTypes.ScenarioElementKey _violatingElementIdentifier;
        private readonly string _synopsis;
        private readonly string _details;
    
        /// <summary>
        /// When only a synopsis is given, Details becomes an empty string rather than null.
        /// </summary>
        public RulesViolation(bool isCritical, R3.Avalanche.SimTypes.ScenarioElementKey violatingElementIdentifier, string synopsis)
            : this(isCritical, violatingElementIdentifier, synopsis, "")
        {
        }

        /// <summary>
        /// Every field is readonly, so a violation cannot change after it is built.
        /// </summary>
        public RulesViolation(bool isCritical, R3.Avalanche.SimTypes.ScenarioElementKey violatingElementIndentifier, string synopsis, string details)
        {
            _violatingElementIdentifier = violatingElementIndentifier;
            _synopsis = synopsis;
            _details = details;
            _isCritical = isCritical;
        }

        
        public R3.Avalanche.SimTypes.ScenarioElementKey ViolatingElementIdentifier { get { return _violatingElementIdentifier; } }   
        public string Synopsis { get { return _synopsis; } }
        public string Details { get { return _details; } }
        public bool IsCritical { get { return _isCritical; } }
    }
}
