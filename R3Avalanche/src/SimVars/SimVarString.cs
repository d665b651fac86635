/*
 * Holds a string sim var. The constructor and CurrentValue both go through setCurrentValue, which
 * keeps the value non-null. The only change supported is Set, which replaces the whole string. The
 * only comparisons supported are equal and not-equal. Animating a value jumps straight to the
 * target, and Clone copies the current value into a new instance built from the same summary.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	[System.Serializable]
	public class SimVarString : SimVarBase
	{
	    // Detailed info

        private string currentValue = ""; 


		/// <summary>
		/// The summary's default value becomes the starting value. A null default becomes "".
		/// </summary>
		public SimVarString(SimVarSummary summary)
            : base(summary)
		{
            if (summary != null)
            {
                setCurrentValue(summary.DefaultValue);
            }
		}


        public override SimVarType VarType
        {
            get { return SimVarType.String; }
        }


        // Changes

        private string applyOperation(SVStringOperation operation, string current, string val)
        {
            if (operation == SVStringOperation.Set)
                return val;

            return current;
        }

        public override void AssertChangeValid(ISimVarChange change)
        {
            SVStringChange strChange = change as SVStringChange;
            if (strChange == null)
                throw new SimVarException("Change is not designed for string variables");

            string val = strChange.Value;

            // Applying the operation cannot fail, so this only checks that the change is an
            // SVStringChange. There are no bounds to test.
            applyOperation(strChange.Operation, currentValue, val);
        }

        public override void ApplyChange(ISimVarChange change)
        {
            // This runs first so that a change of the wrong type throws before the cast below is
            // used.
            AssertChangeValid(change);

            SVStringChange strChange = change as SVStringChange;
            currentValue = applyOperation(strChange.Operation, currentValue, strChange.Value);
        }


        public override string GetDisplayStringFromValue(object val)
        {
            // A null value formats as "".
            return string.Format("{0}", val);
        }


        public override object AnimateValue(object from, object to, double progress)
        {
            // The result is the target for any progress, so the value jumps at once rather than in
            // steps.
            return to;   // Cannot animate a string like this
        }


        public override object CurrentValue
        {
            get
            { return currentValue; }
            set
            { setCurrentValue(value); }
        }

        private void setCurrentValue(object value)
        {
            // Null is stored as "" and any other object as its ToString text, so currentValue is
            // never null.
            currentValue = value == null ? "" : value.ToString();
        }


        public override bool CompareToValue(SimVarComparisonType comparison, object referenceValue)
        {
            if (referenceValue == null)
                throw new SimVarTypeException("Cannot compare a string variable to a null reference value");

            try
            {
                // Non-string reference values are compared by their text. For example, 5 becomes
                // "5", which equals a current value of "5".
                string val = System.Convert.ToString(referenceValue);

                switch (comparison)
                {
                    case SimVarComparisonType.EqualTo:
                        // This comparison is ordinal and case-sensitive, so "abc" does not equal
                        // "ABC".
                        return currentValue.Equals(val);
                    case SimVarComparisonType.NotEqualTo:
                        return !currentValue.Equals(val);
                    default:
                        throw new SimVarTypeException(string.Format("Invalid comparison type for a boolean variable: {0}", comparison));
                }
            }
            catch
            {
                // Any exception from the try block is replaced here. That includes the
                // invalid-comparison exception from the default branch.
                throw new SimVarTypeException(string.Format("Cannot convert reference value ({0}) to a boolean for comparison", referenceValue.ToString()));
            }
        }

        public override ISimVar Clone()
        {
            // The constructor resets the value to the summary's default, so the current value is
            // copied over afterwards.
            SimVarString newClone = new SimVarString(summary);
            newClone.currentValue = currentValue;

            return newClone;
        }
    }
}
