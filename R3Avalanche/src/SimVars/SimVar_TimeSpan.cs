/*
 * Defines the change object for time-span sim vars and the variable class that applies those
 * changes. SVTimeSpanChange stores an operation (Add, Subtract or Set) and an amount. It is
 * serialized under keys with a class-name prefix through the Versioning wrappers. SimVarTimeSpan
 * reads its default value and optional min, max and range from the summary and its Config.
 * AssertChangeValid computes the result of a change and checks it against the bounds. ApplyChange
 * runs that check first and then stores the same result. AnimateValue interpolates linearly in
 * ticks.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
    [System.Serializable]
    [System.Runtime.Serialization.KnownType(typeof(SVTimeSpanOperation))]
    [System.Runtime.Serialization.KnownType(typeof(TimeSpanRange))]
    public class SVTimeSpanChange : SVChangeBase, ISimVarChange
    {
		/// <summary>
		/// The operation decides how Value combines with the variable's current value in
		/// SimVarTimeSpan.applyOperation.
		/// </summary>
		public SVTimeSpanOperation Operation;
		public System.TimeSpan Value;

		public SVTimeSpanChange()
		{ }
	    /// <summary>
	    /// Every time-span change returns the same key, the type itself, so all of them share one
	    /// display key.
	    /// </summary>
	    public override object GetKeyForDisplay()
	    {
	        return typeof (SVTimeSpanChange);
	    }

        protected SVTimeSpanChange(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
			: base(original_info, context)
		{
            // The key names read here must match those written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SVTimeSpanChange));

			Operation = (SVTimeSpanOperation)info.GetValue("SVTimeSpanChange_Operation", typeof(SVTimeSpanOperation));
			Value = (System.TimeSpan)info.GetValue("SVTimeSpanChange_Value", typeof(System.TimeSpan));
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
		{
			// The base data is written first, and the deserializing constructor also reads the
			// base first through its base call.
			base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SVTimeSpanChange));
			info.AddValue("SVTimeSpanChange_Operation", Operation);
			info.AddValue("SVTimeSpanChange_Value", Value);
		}

        /// <summary>
        /// For example, Add with 30 minutes on variable X gives "Add 00:30:00 to variable 'X'".
        /// </summary>
        public override string ToStringForDisplay(IScenarioContext scenarioContext)
        {
            switch (Operation)
            {
                case SVTimeSpanOperation.Add:
                    return string.Format("Add {0} to variable '{1}'", Value, VarName);
                case SVTimeSpanOperation.Subtract:
                    return string.Format("Subtract {0} from variable '{1}'", Value, VarName);
                case SVTimeSpanOperation.Set:
                    return string.Format("Set value of variable '{0}' to {1}", VarName, Value);
            }
            return "Unknown time span change operation";
        }

	    public override bool Equals(object obj)
	    {
            // The base comparison must pass first; only then are the operation and amount
            // compared.
            if (!base.Equals(obj))
                return false;

            SVTimeSpanChange change = obj as SVTimeSpanChange;
            if (change == null)
                return false;

            if (!Operation.Equals(change.Operation))
                return false;

            if (Value != change.Value)
                return false;

            return true;
	    }
	}

    [System.Serializable]
    public class SimVarTimeSpan : SimVarBase
    {
        // Detailed info

        private System.TimeSpan currentValue;

        private System.TimeSpan minValue;
        /// <summary>
        /// minValue defaults to TimeSpan.Zero, so without config the allowed range is 0 to 24
        /// hours, both ends included.
        /// </summary>
        private System.TimeSpan maxValue = new System.TimeSpan(24, 0, 0); // = 1 day
        /// <summary>
        /// The range is only stored and exposed through Range and Clone; this class never applies
        /// it when checking changes.
        /// </summary>
        private TimeSpanRange range;


        public SimVarTimeSpan(SimVarSummary summary)
            : base(summary)
        {
            if (summary != null)
            {
                setCurrentValue(summary.DefaultValue);

                // Config values are cast directly, so a "min" or "max" entry that is not a
                // TimeSpan throws InvalidCastException here.
                if (Config != null)
                {
                    if (Config.ContainsKey("min"))
                        minValue = (System.TimeSpan)Config["min"];

                    if (Config.ContainsKey("max"))
                        maxValue = (System.TimeSpan)Config["max"];

                    if (Config.ContainsKey("range"))
                        range = (TimeSpanRange)Config["range"];
                }
            }
        }


        public override SimVarType VarType
        {
            get { return SimVarType.TimeSpan; }
        }


        // Changes

        private System.TimeSpan applyOperation(SVTimeSpanOperation operation, System.TimeSpan current, System.TimeSpan val)
        {
            switch (operation)
            {
                case SVTimeSpanOperation.Add:
                    return current + val;
                case SVTimeSpanOperation.Set:
                    return val;
                case SVTimeSpanOperation.Subtract:
                    return current - val;
            }

            // An unrecognised operation leaves the value unchanged.
            return current;
        }

        public override void AssertChangeValid(ISimVarChange change)
        {
            SVTimeSpanChange tsChange = change as SVTimeSpanChange;
            if (tsChange == null)
                throw new SimVarException("Change is not designed for time-span variables");

            System.TimeSpan val = tsChange.Value;

            // The result is computed without storing it. For example, 23h plus an Add of 2h gives
            // 25h, which is above the default 24h maximum and throws. Subtracting 1h from 0 gives
            // -1h, which is below the zero minimum and throws.
            System.TimeSpan result = applyOperation(tsChange.Operation, currentValue, val);

            if (result > maxValue)
                throw new SimVarException("Change would take this variable above its maximum value");

            if (result < minValue)
                throw new SimVarException("Change would take this variable below its minimum value");
        }

        public override void ApplyChange(ISimVarChange change)
        {
            // This check throws before currentValue is touched, so a rejected change leaves the
            // variable unchanged.
            AssertChangeValid(change);

            SVTimeSpanChange tsChange = change as SVTimeSpanChange;
            currentValue = applyOperation(tsChange.Operation, currentValue, tsChange.Value);
        }


        public override string GetDisplayStringFromValue(object val)
        {
            return string.Format("{0}", val);
        }


        public override object AnimateValue(object from, object to, double progress)
        {
            // The value moves linearly in ticks. From 10s to 20s at progress 0.25 gives 12.5s.
            // Progress outside 0 to 1 extrapolates beyond the two ends, and the cast to long
            // truncates fractional ticks.
            double diff = ((System.TimeSpan)to - (System.TimeSpan)from).Ticks;
            return System.TimeSpan.FromTicks((long)(((System.TimeSpan)from).Ticks + diff * progress));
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
            try
            {
                // This is an unboxing cast, so null or any boxed type other than TimeSpan (such as
                // a string) throws.
                currentValue = (System.TimeSpan)value;
            }
            catch
            {
                // Any value that cannot be cast becomes zero rather than being rejected.
                currentValue = System.TimeSpan.FromSeconds(0);
            }
        }


        public override bool CompareToValue(SimVarComparisonType comparison, object referenceValue)
        {
            if (referenceValue == null)
                throw new SimVarTypeException("Cannot compare a time-span variable to a null reference value");

            try
            {
                // The reference value must already be a boxed TimeSpan; it is not parsed from
                // text.
                System.TimeSpan val = (System.TimeSpan)referenceValue;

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
                        throw new SimVarTypeException(string.Format("Invalid comparison type for a time-span variable: {0}", comparison.ToString()));
                }
            }
            catch
            {
                // Exceptions from the try block, including the invalid-comparison one, surface
                // with this conversion message.
                throw new SimVarTypeException(string.Format("Cannot convert reference value ({0}) to a time-span for comparison", referenceValue.ToString()));
            }
        }



        #region Extra members


        public System.TimeSpan MinValue
        {
            get { return minValue; }
        }

        public System.TimeSpan MaxValue
        {
            get { return maxValue; }
        }

        public TimeSpanRange Range
        {
            get { return range; }
        }

        #endregion


        public override ISimVar Clone()
        {
            // The constructor rereads the default value and Config from the summary, and then the
            // fields are overwritten so the clone matches this instance.
            SimVarTimeSpan newClone = new SimVarTimeSpan(summary);
            newClone.currentValue = currentValue;
            newClone.minValue = minValue;
            newClone.maxValue = maxValue;
            newClone.range = range;

            return newClone;
        }
    }
}
