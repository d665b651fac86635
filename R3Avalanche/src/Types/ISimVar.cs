using System;
using R3.Avalanche.Core;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A simulation variable
    /// </summary>
    public interface ISimVar
    {
        /// <summary>
        /// Checks a change without applying it. It returns void, so a rejection can only surface as
        /// an exception.
        /// </summary>
        void AssertChangeValid(ISimVarChange change);
        /// <summary>
        /// Applies the change. Checking is a separate call, so a caller that needs validation runs
        /// AssertChangeValid first.
        /// </summary>
        void ApplyChange(ISimVarChange change);

        /// <summary>
        /// Display to the user the value in a "client-useful", read-only form.
        /// </summary>
        string GetDisplayStringFromValue(Object val);

        /// <summary>
        /// Current value animation facility
        /// </summary>
        object AnimateValue(object from, object to, double progress);

        /// <summary>
        /// Evaluate a comparison against a given parameter
        /// </summary>
        bool CompareToValue(SimVarComparisonType comparison, object referenceValue);

        /// <summary>
        /// Name of this thing, unique within this server's SimArena domain.
        /// Case sensitive.
        /// </summary>
        string VarName { get; }

        /// <summary>
        /// Type of a SimVar accepted by this construction method
        /// </summary>
        SimVarType VarType { get; }

        /// <summary>
        /// Short description of this variable, or null if there is none.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Caption provided from this.Declaration
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Display string for the Membership Console's listing of registered vars
        /// </summary>
        string DisplayString { get; }

        /// <summary>
        /// SimStates called for current value
        /// </summary>
        Object CurrentValue { get; }
        
        /// <summary>
        /// Provide a deep clone of yourself, so that external factories
        /// can generate a list of our structure without us handing our structure
        /// itself back over the wall.
        /// </summary>
        ISimVar Clone();
    }
}
