using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Holds the shared descriptive data in a SimVarSummary. Subclasses own the value, its
    /// validation and its animation.
    /// </summary>
    [Serializable]
	public abstract class SimVarBase : ISimVar
    {
        /// <summary>
        /// Kept by reference. Clone passes the same summary instance on, so clones share it.
        /// </summary>
        protected SimVarSummary summary;

        /// <summary>
        /// Returns a value between the "from" value and the "to" value, based on the value given by progress
        /// </summary>
        /// <param name="from">The "from" value, at progress = 0</param>
        /// <param name="to">The "to" value, at progress = 1</param>
        /// <param name="progress">The progress for the animation between the two values</param>
        /// <returns>A value between the "from" value and the "to" value</returns>
        public abstract object AnimateValue(object from, object to, double progress);
        
        /// <summary>
        /// Compares this variable to a reference value by some comparison. Used for evaluating
        /// whether this variable meets a requirement. 
        /// </summary>
        /// <param name="comparison">The type of comparison to perform</param>
        /// <param name="referenceValue">The reference value to compare against</param>
        /// <returns></returns>
        public abstract bool CompareToValue(SimVarComparisonType comparison, object referenceValue);

        /// <summary>
        /// Asserts that the given change can be applied legally to this variable
        /// </summary>
        /// <param name="change">The change to check</param>
        public abstract void AssertChangeValid(ISimVarChange change);

        /// <summary>
        /// Applies the given change to this variable
        /// </summary>
        /// <param name="change">The change to apply</param>
        public abstract void ApplyChange(ISimVarChange change);
        
        /// <summary>
        /// Gets/sets the current value for this variable. The setter does not perform any validity checking; 
        /// it's highly recommended to change variables using Change objects instead which perform validity checking and follow
        /// any special changes needed (see ApplyChange() above)
        /// </summary>
        public abstract object CurrentValue { get; set; }
        
        /// <summary>
        /// Returns the type of this variable
        /// </summary>
        public abstract SimVarType VarType { get; }
        public abstract ISimVar Clone();

        /// <summary>
        /// Name, Description, Caption and Config all read through this summary, so they require it
        /// to be non-null.
        /// </summary>
        protected SimVarBase(SimVarSummary summary)
        {
			this.summary = summary;
        }

        /// <summary>
        /// A null value formats as an empty string.
        /// </summary>
        public virtual string GetDisplayStringFromValue(object val)
        {
            return String.Format("{0}", val);
        }

        public string VarName
        {
            get { return summary.Name; }
        }

        public string Description
        {
            get { return summary.Description; }
        }

        public string Caption
        {
            get { return summary.Caption; }
        }

        public Dictionary<String, object> Config
        {
            get { return summary.Config; }
        }

        /// <summary>
        /// Goes through the virtual formatter, so subclass display rules apply to the current
        /// value.
        /// </summary>
        public string DisplayString
        {
            get { return GetDisplayStringFromValue(CurrentValue); }
        }

        public override string ToString()
        {
            return String.Format("{0} : {1}", VarName, Description);
        }
    }
}
