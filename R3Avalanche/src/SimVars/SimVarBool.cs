/*
 * Holds a boolean simulation variable that is changed through SVBoolChange objects. ApplyChange
 * checks the change with AssertChangeValid and then replaces the stored value when the operation
 * is Set. The constructor seeds the value from the summary's default and reads an optional display
 * style from the summary's config dictionary. A value that cannot be unboxed as a bool becomes
 * false instead of throwing. Comparisons support only equal and not-equal, and animation jumps
 * straight to the target value.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    [Serializable]
    public class SimVarBool : SimVarBase
    {
        private Boolean currentValue;
        private SVBoolDisplayStyle displayStyle;

        public SimVarBool(SimVarSummary summary)
            : base(summary)
        {
            // With a null summary the value stays false and the display style keeps its default.
            if (summary == null)
            {
                return;
            }
            this.setCurrentValue(summary.DefaultValue);

            if (this.Config != null)
            {
                // The entry is unboxed directly, so a value of an unrelated type throws
                // InvalidCastException from the constructor.
                if (this.Config.ContainsKey("displaystyle"))
                    this.displayStyle = (SVBoolDisplayStyle)this.Config["displaystyle"];
            }
        }

        public override SimVarType VarType
        {
            get { return SimVarType.Boolean; }
        }


        /// <summary>
        /// Only Set is handled; any other operation returns the current value, so such a change is
        /// accepted but has no effect.
        /// </summary>
        private static Boolean applyOperation(SVBoolOperation operation, Boolean current, Boolean val)
        {
            switch (operation)
            {
                case SVBoolOperation.Set:
                    return val;
                default:
                    return current;
            }
        }

        #region IBasicSimVar Members

        public override void AssertChangeValid(ISimVarChange change)
        {
            SVBoolChange c = change as SVBoolChange;
            if (c == null)
            {
                throw new SimVarException("Change is not designed for boolean variables");
            }

            Boolean val = c.Value;
            // The result is discarded because no boolean result can be out of range; the only
            // rejection here is a change of the wrong type.
            applyOperation(c.Operation, currentValue, val);
        }

        public override void ApplyChange(ISimVarChange change)
        {
            this.AssertChangeValid(change);

            SVBoolChange c = (SVBoolChange)change;
            // The direct cast cannot fail, because AssertChangeValid has already thrown for
            // anything that is not an SVBoolChange.
            currentValue = applyOperation(c.Operation, currentValue, c.Value);
        }

        public override string GetDisplayStringFromValue(object val)
        {
            return String.Format("{0}", val);
        }

        public override object AnimateValue(object from, object to, double progress)
        {
            // There is no in-between for booleans, so at any progress, 0 included, the result is
            // the target value.
            return to;
        }

        public override object CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                this.setCurrentValue(value);
            }
        }

        private void setCurrentValue(object value)
        {
            try
            {
                // Unboxing needs an actual boxed bool; a null, or a string such as "true", lands
                // in the catch and sets false.
                currentValue = (Boolean)value;
            }
            catch
            {
                currentValue = false;
            }
        }

        #endregion

        #region IComparableSimVar Members

        public override bool CompareToValue(SimVarComparisonType comparison, object referenceValue)
        {
            if (referenceValue == null)
            {
                throw new SimVarTypeException("Cannot compare a boolean variable to a null reference value");
            }

            try
            {
                // The reference must be a boxed bool; unlike SimVarNum, no conversion is tried, so
                // 1 or "true" is rejected.
                Boolean val = (Boolean)referenceValue;

                switch (comparison)
                {
                    case SimVarComparisonType.EqualTo:
                        return currentValue == val;
                    case SimVarComparisonType.NotEqualTo:
                        return currentValue != val;
                    default:
                        throw new SimVarTypeException(String.Format("Invalid comparison type for a boolean variable: {0}", comparison));
                }
            }
            catch
            {
                throw new SimVarTypeException(String.Format("Cannot convert reference value ({0}) to a boolean for comparison", referenceValue));
            }
        }

        #endregion

        #region ILimitedDisplaySimVar Members

        public SVBoolDisplayStyle DisplayStyle
        {
            get
            {
                return displayStyle;
            }

            set
            {
                displayStyle = value;
            }
        }

        #endregion

        public override ISimVar Clone()
        {
            // The object initializer overwrites the value and style that the constructor derived
            // from the summary, so the clone matches this instance rather than the defaults.
            return new SimVarBool(this.summary) { displayStyle = this.displayStyle, currentValue = this.currentValue };
        }
    }
}
