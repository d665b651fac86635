/*
 * Holds the values of a set of named, typed parameters alongside the specs that define them, so
 * values can be read back with a default when unset or mistyped. Specs are registered first,
 * through the constructors or the AddKnown methods, and registration seeds each value with the
 * spec's default. Setters then check the name and AppParameterType against the spec before
 * storing, while getters fall back to the spec's default. Enum values are stored as strings. Both
 * dictionaries are serialized under fixed keys, and deserialization also accepts specs stored as a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// This class is the output of a running application -- it contains a key/value set
    /// of parameters (see also AppParameterInfo). Remember you need to register a
    /// parameter as known before you can "get" or "set" it.
    /// </summary>
    [Serializable()]
    public class AppParameterValues : ISerializable
    {
        /// <summary>
        /// Current value per parameter name. A key here without a matching key in paramSpecs makes
        /// getValue throw KeyNotFoundException when the stored value is null or of another type,
        /// because it then looks up the default.
        /// </summary>
        private Dictionary<string, object> paramValues = new Dictionary<string, object>();
        /// <summary>
        /// Spec per parameter name. It decides which names may be set and with which
        /// AppParameterType, and supplies the defaults.
        /// </summary>
        private Dictionary<string, AppParameterInfo> paramSpecs = new Dictionary<string, AppParameterInfo>();

        #region ISerializable Members

        protected AppParameterValues(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppParameterValues));

            paramValues = (Dictionary<string, object>)info.GetValue("ScriptParamHolder_paramValues", typeof(Dictionary<string, object>));


            // Specs are read as a dictionary first; any exception, or a null result, sends the
            // code to the list form read from the same key below.
            try
            {
                paramSpecs = (Dictionary<string, AppParameterInfo>)info.GetValue("ScriptParamHolder_paramSpecs", typeof(Dictionary<string, AppParameterInfo>));
            }
            catch (Exception)
            {
                // Don't worry about it.
                paramSpecs = null;
            }

            // See if this is an old version where the parameter specs are just a list not a dictionary
            if (paramSpecs == null)
            {
                // Fallback for specs stored as a List. Each entry is keyed by its ParamName, so a
                // later duplicate name overwrites an earlier one.
                List<AppParameterInfo> slowSpecs = (List<AppParameterInfo>)info.GetValue("ScriptParamHolder_paramSpecs", typeof(List<AppParameterInfo>));
                paramSpecs = new Dictionary<string, AppParameterInfo>();
                foreach (AppParameterInfo inf in slowSpecs)
                {
                    paramSpecs[inf.ParamName] = inf;
                }

            }
        }

        public AppParameterInfo[] KnownParameters
        {
            get
            {
                // Returns a new array on each call, so changing it does not alter the registered
                // specs; the order follows the dictionary's enumeration.
                return new List<AppParameterInfo>(paramSpecs.Values).ToArray();
            }
        }

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppParameterValues));

            // These keys must match the ones read by the deserializing constructor, or values
            // written here cannot be read back.
            info.AddValue("ScriptParamHolder_paramValues", paramValues);
            info.AddValue("ScriptParamHolder_paramSpecs", paramSpecs);

        }
        #endregion

        /// <summary>
        /// Starts with no specs, so every set call throws and every get call throws until
        /// parameters are registered.
        /// </summary>
        public AppParameterValues()
        {
            // Create an "empty" parameter values.
        }

        /// <summary>
        /// Registers each spec in order and seeds its value with the default. A null sequence gives
        /// an empty holder, and a repeated name throws.
        /// </summary>
        public AppParameterValues(IEnumerable<AppParameterInfo> appParameterInfo)
        {
            // Create an set of parameter values set with default values.
            if (appParameterInfo != null)
            {
                foreach (AppParameterInfo parameterInfo in appParameterInfo)
                {
                    registerKnownParameter(parameterInfo);
                }
            }
        }

        public AppParameterValues(AppParameterValues other)
        {
            // Copies the value map; the stored value objects are the same references as in the
            // source.
            paramValues = new Dictionary<string, object>(other.paramValues);
            paramSpecs = new Dictionary<string, AppParameterInfo>();

            // Builds a new spec dictionary, but the AppParameterInfo objects are shared with the
            // source rather than cloned.
            StructureUtils.Foreach(other.paramSpecs, (KeyValuePair<string, AppParameterInfo> pair) =>
            {
                this.paramSpecs[pair.Key] = pair.Value;
            });
        }

        /// <summary>
        /// Each AddKnown method builds a spec through the matching AppParameterInfo factory and
        /// registers it, with the same duplicate check.
        /// </summary>
        public void AddKnownStringParameter(string paramName, string defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateStringParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownBooleanParameter(string paramName, bool defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateBooleanParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownIntegerParameter(string paramName, int defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateIntegerParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownDoubleParameter(string paramName, double defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateDoubleParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownDateTimeParameter(string paramName, DateTime defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateDateTimeParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownTimeSpanParameter(string paramName, TimeSpan defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateTimeSpanParameter(paramName, defaultValue, usageHint));
        }

        public void AddKnownEnumParameter<T>(string paramName, T defaultValue, string usageHint)
        {
            this.registerKnownParameter(AppParameterInfo.CreateEnumParameter<T>(paramName, defaultValue, usageHint));
        }

        private void registerKnownParameter(AppParameterInfo appParameterInfo)
        {
            // A name registered twice throws rather than overwriting the earlier spec and value.
            if (!paramSpecs.ContainsKey(appParameterInfo.ParamName))
            {
                paramSpecs[appParameterInfo.ParamName] = appParameterInfo;
                // Seeding the default keeps paramValues and paramSpecs in step, so ParamExists is
                // true right after registration.
                paramValues[appParameterInfo.ParamName] = appParameterInfo.DefaultValue;
            }
            else throw new Exception("Parameter '" + appParameterInfo.ParamName + "' is already known about - you can't add it twice");
        }

        /// <summary>
        /// Checks paramValues only. A name present in paramSpecs but missing from paramValues,
        /// which the ParamValues setter allows, reports false even though getValue would return its
        /// default.
        /// </summary>
        public bool ParamExists(string paramName)
        {
            return paramValues.ContainsKey(paramName);
        }

        public string GetStringParam(string paramName)
        {
            return getValue<string>(paramName);
        }

        public int GetIntParam(string paramName)
        {
            return getValue<int>(paramName);
        }

        public bool GetBoolParam(string paramName)
        {
            return getValue<bool>(paramName);
        }

        public double GetDoubleParam(string paramName)
        {
            return getValue<double>(paramName);
        }

        public DateTime GetDateTimeParam(string paramName)
        {
            return getValue<DateTime>(paramName);
        }

        public TimeSpan GetTimeSpanParam(string paramName)
        {
            return getValue<TimeSpan>(paramName);
        }

        public string GetRawEnumParameter(string paramName)
        {
            return getValue<string>(paramName);
        }

        /// <summary>
        /// Reads the stored string and parses it into T. For example, a value set with
        /// SetEnumParam(Color.Red) is stored as "Red" and parses back to Color.Red. Enum.Parse
        /// throws if the string is null or names no member of T.
        /// </summary>
        public T GetEnumParameter<T>(string paramName)
        {
            string rawValue = getValue<string>(paramName);
            return (T) Enum.Parse(typeof(T), rawValue);
        }

        public List<string> GetRawEnumParameterChoices(string paramName)
        {
            // Throws ArgumentException unless the name is registered with the Enum type; each
            // choice is then turned into its string form.
            assertParamHasType(paramName, AppParameterType.Enum);
            return StructureUtils.ConvertAll(paramSpecs[paramName].Choices, (object choice) => choice.ToString());
        }

        /// <summary>
        /// The fallbacks run in this order: the stored value if it is a T; otherwise the spec's
        /// default cast to T; with no value entry but a known spec, the default; with neither, an
        /// Exception. For example, a name registered as Integer with default 5 whose stored value
        /// is a string (possible through ParamValues) returns 5 from GetIntParam. The cast throws
        /// InvalidCastException when the default is not a T.
        /// </summary>
        private T getValue<T>(string paramName)
        {
            if (paramValues.ContainsKey(paramName))
            {
                object obj = paramValues[paramName];
                if (obj == null)
                {
                    // The AppParameterValues could still have "null" but we
                    // don't want the client program to see it because then
                    // it'd have to cancel all that casting logic.
                    return (T)paramSpecs[paramName].DefaultValue;
                }
                else if (obj is T)
                {
                    return (T)obj;
                }
                else
                {
                    return (T)paramSpecs[paramName].DefaultValue;
                }
            }
            else if (paramSpecs.ContainsKey(paramName))
            {
                // In this case, we don't have a value for the parameters,
                // but the parameter is a known parameter, so we can return
                // the default value for it.
                return (T)paramSpecs[paramName].DefaultValue;
            }
            throw new Exception("You are requesting parameter '" + paramName + "' from a scriptable object, but that parameter has not been set!");
        }

        public void SetStringParam(string paramName, string value)
        {
            setValue(paramName, AppParameterType.String, value);
        }

        public void SetIntParam(string paramName, int value)
        {
            setValue(paramName, AppParameterType.Integer, value);
        }

        public void SetBoolParam(string paramName, bool value)
        {
            setValue(paramName, AppParameterType.Boolean, value);
        }

        public void SetDoubleParam(string paramName, double value)
        {
            setValue(paramName, AppParameterType.Double, value);
        }

        public void SetDateTimeParam(string paramName, DateTime value)
        {
            setValue(paramName, AppParameterType.DateTime, value);
        }

        public void SetTimeSpanParam(string paramName, TimeSpan value)
        {
            setValue(paramName, AppParameterType.TimeSpan, value);
        }

        public void SetRawEnumParam(string paramName, string value)
        {
            setValue(paramName, AppParameterType.Enum, value);
        }

        public void SetEnumParam<T>(string paramName, T value)
        {
            // Enums are stored by name, as GetEnumParameter expects. A null value is stored as
            // null, which the getters turn into the default.
            setValue(paramName, AppParameterType.Enum, value == null ? null : value.ToString());
        }


        /// <summary>
        /// The type check comes before the write, so a wrong name or type leaves paramValues
        /// unchanged.
        /// </summary>
        private void setValue(string paramName, AppParameterType targetType, object value)
        {
            assertParamHasType(paramName, targetType);
            paramValues[paramName] = value;
        }

        private void assertParamHasType(string paramName, AppParameterType targetType)
        {
            if (!paramSpecs.ContainsKey(paramName))
            {
                throw new ArgumentException(String.Format("Parameter {0} can't be found.", paramName));
            }
            // Only the declared AppParameterType is compared, so SetRawEnumParam and SetEnumParam
            // both pass for any Enum parameter.
            if (paramSpecs[paramName].AppParameterType != targetType)
            {
                throw new ArgumentException(String.Format("Attempting to set value of parameter {0} with wrong type", paramName));
            }
        }

        /// <summary>
        /// Formats each stored value as name=value joined by commas, for example "count=3,
        /// on=True". A null value prints as "count=", and an empty holder gives an empty string.
        /// </summary>
        public override string ToString()
        {
            List<string> stringItems = new List<string>();

            foreach (KeyValuePair<string, object> kvp in paramValues)
            {
                string item = string.Format("{0}={1}", kvp.Key, kvp.Value);
                stringItems.Add(item);
            }
            return listToCommaSeparatedString(stringItems, "");
        }

        private static String listToCommaSeparatedString(System.Collections.IList items, String text_for_none)
        {
            if (items == null || items.Count == 0)
            {
                return text_for_none;
            }

            // Each item is trimmed, so leading or trailing spaces in the values are dropped from
            // the output.
            String ret = items[0].ToString().Trim();
            for (int i = 1; i < items.Count; i++)
            {
                ret += String.Format(", {0}", items[i].ToString().Trim());
            }
            return ret;
        }

        /// <summary>
        /// The setter replaces the dictionary by reference; getValue and setValue assume its keys
        /// line up with ParamSpecs.
        /// </summary>
        public Dictionary<string, object> ParamValues
        {
            get { return paramValues; }
            set { paramValues = value; }
        }

        /// <summary>
        /// Replacing the specs changes which names and types setValue accepts, while the existing
        /// values stay as they are.
        /// </summary>
        public Dictionary<string, AppParameterInfo> ParamSpecs
        {
            get { return paramSpecs; }
            set { paramSpecs = value; }
        }

        /// <summary>
        /// Equality needs equal counts, an equal spec for every name by AppParameterInfo.Equals,
        /// and an equal value for every name by Object.Equals. Dictionary order does not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            AppParameterValues other = obj as AppParameterValues;

            if (other == null)
            {
                return false;
            }

            // Checking the counts first lets the loops test only one direction: with equal counts,
            // every key of this one found in other means the key sets match.
            if (paramValues.Count != other.paramValues.Count)
            {
                return false;
            }

            if (paramSpecs.Count != other.paramSpecs.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, AppParameterInfo> kvp in paramSpecs)
            {
                if (other.paramSpecs.ContainsKey(kvp.Key) == false)
                {
                    return false;
                }

                if (!other.paramSpecs[kvp.Key].Equals(kvp.Value))
                {
                    return false;
                }
            }

            foreach (KeyValuePair<string, object> kvp in paramValues)
            {
                if (!other.paramValues.ContainsKey(kvp.Key))
                {
                    return false;
                }

                if (!Object.Equals(other.paramValues[kvp.Key], kvp.Value))
                {
                    return false;
                }
            }

            return true;

        }
    }
}
