using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    [Serializable]
    public class SimVarNum : SimVarBase
    {
        private Double currentValue;

        /// <summary>
        /// The minimum is 0 when the config has no min entry, so in that case any change with a
        /// negative result is rejected.
        /// </summary>
        private Double _min;
        /// <summary>
        /// With no max entry, the upper bound is Double.MaxValue.
        /// </summary>
        private Double _max = Double.MaxValue;
        private int _decplaces;

        public SimVarNum(SimVarSummary summary)
            : base(summary)
        {
            // With a null summary the value stays 0 and the bounds keep their field defaults.
            if (summary == null)
            {
                return;
            }
            this.setCurrentValue(summary.DefaultValue);

            if (this.Config != null)
            {
                // Entries are unboxed directly, so min and max must be boxed doubles and decplaces
                // a boxed int; a boxed int stored for min throws InvalidCastException.
                if (this.Config.ContainsKey("min"))
                    this._min = (Double)this.Config["min"];
                if (this.Config.ContainsKey("max"))
                    this._max = (Double)this.Config["max"];
                if (this.Config.ContainsKey("decplaces"))
                    this._decplaces = (int)this.Config["decplaces"];
            }
        }

        public override SimVarType VarType
        {
            get { return SimVarType.Number; }
        }


        /// <summary>
        /// An unknown operation leaves the value as it is.
        /// </summary>
        private static Double applyOperation(SVNumOperation operation, Double current, Double val)
        {
            switch (operation)
            {
                case SVNumOperation.Add:
                    return current + val;
                case SVNumOperation.Set:
                    return val;
                case SVNumOperation.Subtract:
                    return current - val;
                default:
                    return current;
            }
        }

        #region IBasicSimVar Members

        public override void AssertChangeValid(ISimVarChange change)
        {
            SVNumChange c = change as SVNumChange;
            if (c == null)
            {
                throw new SimVarException("Change is not designed for number variables");
            }

            Double val = c.Value;

            Double proposedValue = applyOperation(c.Operation, currentValue, val);

            // Both bounds are inclusive: with min 0 and max 10, a current value of 8 plus Add 2
            // gives 10 and passes, while Add 3 gives 11 and throws. A NaN result fails both tests
            // and is accepted.
            if (proposedValue > _max)
                throw new SimVarException("Change would take this variable above its maximum value");

            if (proposedValue < _min)
                throw new SimVarException("Change would take this variable below its minimum value");
        }

        public override void ApplyChange(ISimVarChange change)
        {
            this.AssertChangeValid(change);

            SVNumChange c = (SVNumChange)change;
            // This recomputes the same result the check has just approved, so the stored value is
            // the one that was checked.
            currentValue = applyOperation(c.Operation, currentValue, c.Value);
        }

        public override string GetDisplayStringFromValue(object val)
        {
            return String.Format("{0}", val);
        }

        public override object AnimateValue(object from, object to, double progress)
        {
            // Linear interpolation: from 2 to 10 at progress 0.25 gives 2 + 8 × 0.25 = 4. Both
            // arguments must be boxed doubles, and progress is not clamped, so a progress of 1.5
            // gives 14.
            double difference = (double)to - (double)from;
            return (double)from + (difference * progress);
        }
        #region IBasicSimVar Members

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

        #endregion

        public double CurrentValueAsDouble
        {
            get { return currentValue; }
        }

        private void setCurrentValue(object value)
        {
            try
            {
                // Any numeric type is converted, so a boxed int such as 5 sets 5. A null sets 0,
                // and a value that cannot be converted falls into the catch and sets 0.
                currentValue = Convert.ToDouble(value);
            }
            catch
            {
                currentValue = 0;
            }
        }

        #endregion

        #region IComparableSimVar Members

        public override bool CompareToValue(SimVarComparisonType comparison, object referenceValue)
        {
            if (referenceValue == null)
            {
                throw new SimVarTypeException("Cannot compare a number variable to a null reference value");
            }

            try
            {
                // Unlike SimVarBool, any convertible reference is accepted, such as a boxed int or
                // the string "5".
                Double val = Convert.ToDouble(referenceValue);

                switch (comparison)
                {
                    case SimVarComparisonType.LessThan:
                        return currentValue < val;
                    case SimVarComparisonType.LessOrEqual:
                        return currentValue <= val;
                    case SimVarComparisonType.EqualTo:
                        return currentValue == val;
                    case SimVarComparisonType.NotEqualTo:
                        return currentValue != val;
                    case SimVarComparisonType.GreaterOrEqual:
                        return currentValue >= val;
                    case SimVarComparisonType.GreaterThan:
                        return currentValue > val;
                    default:
                        throw new SimVarTypeException(String.Format("Invalid comparison type for a number variable: {0}", comparison));
                }
            }
            catch
            {
                throw new SimVarTypeException(String.Format("Cannot convert reference value ({0}) to a number for comparison", referenceValue));
            }
        }

        #endregion

        #region ILimitedDisplaySimVar Members

        public int DecimalPlaces
        {
            get
            {
                return this._decplaces;
            }
        }

        #endregion

        #region ISliderSimVar Members

        public double MinValue
        {
            get { return this._min; }
        }

        public double MaxValue
        {
            get { return this._max; }
        }

        #endregion


        public override ISimVar Clone()
        {
            // The constructor reads the bounds again from the same summary; the initializer then
            // copies this instance's bounds, decimal places and current value over them.
            return new SimVarNum(this.summary){ currentValue = this.currentValue, _min = this._min, _max = this._max, _decplaces = this._decplaces };
        }
    }
}
