using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using System.ComponentModel;

namespace R3.Avalanche.Plugin
{
    [Serializable()]
    public sealed class AppConditionInfo
    {
        /// <summary>
        /// The name is readonly and is checked to be non-empty at construction. It is also what
        /// ToString returns.
        /// </summary>
        private readonly string conditionName;
        private string description;
        [OptionalField()]
        private string helpUsage;
        [OptionalField()]
        private int versionNumber = 0;

        /// <summary>
        /// Create a new condition with empty descriptions.
        /// </summary>
        /// <param name="commandName">The name of the condition.</param>
        public AppConditionInfo(string commandName)
            : this(commandName, 0, "", "")
        {
        }

        /// <summary>
        /// Create a new condition.
        /// </summary>
        /// <param name="conditionName">The name of the condition.</param>
        /// <param name="description">A (semi) user friendly description of
        /// what the condition is.</param>
        /// <param name="helpUsage">A more thorough explanation of how the condition
        /// works and what it does</param>
        public AppConditionInfo(string conditionName, string description, string helpUsage)
            : this(conditionName, 0, description, helpUsage)
        {
        }

        /// <summary>
        /// Create a new condition with empty descriptions.
        /// </summary>
        /// <param name="commandName">The name of the condition.
        /// Condition names must be unique in the system.</param>
        /// <param name="versionNumber">The version number of the condition.
        /// This MUST be either 0 (zero) or a "small" increment (1).
        /// </param>
        public AppConditionInfo(string commandName, int versionNumber)
            : this(commandName, versionNumber, "", "")
        {
        }

        /// <summary>
        /// This field is declared after the constructors but initialized before any of them run.
        /// The copy constructor replaces it.
        /// </summary>
        private Dictionary<string, AppParameterInfo> paramSpecs = new Dictionary<string, AppParameterInfo>();

        public AppConditionInfo(string conditionName, int versionNumber, string description, string helpUsage)
        {
            // A null or empty name is rejected here. That covers every other constructor, since
            // they all chain to this one.
            if (string.IsNullOrEmpty(conditionName))
            {
                throw new ArgumentException("Condition name can not be empty.");
            }
            this.conditionName = conditionName;
            this.description = description;
            this.helpUsage = helpUsage;
            this.versionNumber = versionNumber;
        }

        public AppConditionInfo(AppConditionInfo other)
            : this(other.conditionName, other.versionNumber, other.description, other.helpUsage)
        {
            // Now we just need to clone the parameters
            this.paramSpecs = new Dictionary<string, AppParameterInfo>();
            foreach (KeyValuePair<string, AppParameterInfo> param in other.paramSpecs)
            {
                // Each parameter spec is deep-copied, so changing the copy does not change the
                // source.
                this.paramSpecs[param.Key] = new AppParameterInfo(param.Value);
            }
        }

        public void AddStringParameter(string paramName, string defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateStringParameter(paramName, defaultValue, usageHint));
        }

        public void AddIntegerParameter(string paramName, int defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateIntegerParameter(paramName, defaultValue, usageHint));
        }

        public void AddBooleanParameter(string paramName, bool defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateBooleanParameter(paramName, defaultValue, usageHint));
        }

        public void AddDoubleParameter(string paramName, double defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateDoubleParameter(paramName, defaultValue, usageHint));
        }

        public void AddDateTimeParameter(string paramName, DateTime defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateDateTimeParameter(paramName, defaultValue, usageHint));
        }

        public void AddTimeSpanParameter(string paramName, TimeSpan defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateTimeSpanParameter(paramName, defaultValue, usageHint));
        }

        public void AddEnumParameter<T>(string paramName, T defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateEnumParameter<T>(paramName, defaultValue, usageHint));
        }

        public void AddEnumParameter(string paramName, string[] enumValues, string defaultValue, string usageHint)
        {
            this.registerParameter(AppParameterInfo.CreateEnumParameter(paramName, enumValues, defaultValue, usageHint));
        }

        /// <summary>
        /// A duplicate parameter name throws and leaves the existing spec in place.
        /// </summary>
        private void registerParameter(AppParameterInfo parameter)
        {
            if (this.paramSpecs.ContainsKey(parameter.ParamName))
            {
                throw new ArgumentException(String.Format("Parameter name {0} already exists.", parameter.ParamName));
            }
            this.paramSpecs[parameter.ParamName] = parameter;
        }

        /// <summary>
        /// Add a sequence of parameters to this object.
        /// </summary>
        /// <param name="parameters">A set of (possibly zero) additional
        /// parameters specifying the settings for this condition.</param>
        public void AddParameters(IEnumerable<AppParameterInfo> parameters)
        {
            if (parameters != null)
            {
                foreach (AppParameterInfo parameterInfo in parameters)
                {
                    this.registerParameter(parameterInfo);
                }
            }
        }

        /// <summary>
        /// The cast sends the call to the IEnumerable overload instead of calling this method
        /// again.
        /// </summary>
        public void AddParameters(params AppParameterInfo[] parameters)
        {
            this.AddParameters((IEnumerable<AppParameterInfo>)parameters);
        }

        public string ConditionName
        {
            get { return conditionName; }
        }

        public override string ToString()
        {
            return conditionName;
        }

        public List<AppParameterInfo> Parameters
        {
            // Returns a new list each time, so adding to it does not register a parameter.
            get { return new List<AppParameterInfo>(paramSpecs.Values); }
        }

        public string Description
        {
            get { return description ?? ""; }
        }

        public string HelpUsage
        {
            get { return helpUsage ?? ""; }
        }

        public int VersionNumber
        {
            get { return versionNumber; }
        }

        /// <summary>
        /// Create an "empty" version of this condition. The condition does not have
        /// any known values, everything is set to default values.
        /// </summary>
        public AppCondition CreateEmptyCondition()
        {
            return new AppCondition(this);
        }

        public bool Equals(AppConditionInfo obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            // The paramSpecs dictionaries are compared entry by entry. Two separately built infos
            // with the same parameters are therefore equal.
            return Equals(obj.conditionName, this.conditionName)
                    && StructureUtils.IsDictionaryEquals(obj.paramSpecs, this.paramSpecs)
                    && Equals(obj.description, this.description)
                    && Equals(obj.helpUsage, this.helpUsage)
                    && obj.versionNumber == this.versionNumber;
                       
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check keeps Equals symmetric.
            if (obj.GetType() != typeof (AppConditionInfo)) return false;
            return Equals((AppConditionInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (conditionName != null ? conditionName.GetHashCode() : 0);
                // The hash uses the parameter count, which matches the entry-wise comparison
                // in Equals.
                result = (result*397) ^ (paramSpecs != null ? paramSpecs.Count : 0);
                result = (result*397) ^ (description != null ? description.GetHashCode() : 0);
                result = (result*397) ^ (helpUsage != null ? helpUsage.GetHashCode() : 0);
                result = (result*397) ^ versionNumber;
                return result;
            }
        }
    }

    [Serializable()]
    public sealed class AppCondition
    {
        private AppConditionInfo conditionInfo;
        private AppParameterValues parameters;

        public AppCondition(AppConditionInfo conditionInfo)
        {
            this.conditionInfo = conditionInfo;
            // The parameters start at the spec defaults. The condition keeps a reference to the
            // info it was given, not a copy.
            this.parameters = new AppParameterValues(conditionInfo.Parameters.ToArray());
        }
        public AppCondition(AppCondition other)
        {
            // Cloning deep-copies the info. That gives it a new paramSpecs dictionary with
            // equal entries.
            this.conditionInfo = new AppConditionInfo(other.conditionInfo);
            this.parameters = new AppParameterValues(other.parameters);
        }

        public string ConditionName
        {
            get { return this.conditionInfo.ConditionName; }
        }

        public AppParameterValues Parameters
        {
            get { return parameters; }
            set { this.parameters = value; }
        }

        public string Description
        {
            get { return this.conditionInfo.Description; }
        }

        public string HelpUsage
        {
            get { return this.conditionInfo.HelpUsage; }
        }

        public int VersionNumber
        {
            get { return this.conditionInfo.VersionNumber; }
        }

        /// <summary>
        /// Return some meaninful string representation of this condition.
        /// </summary>
        /// <returns>Some meaningful string representation of this condition.</returns>
        public override string ToString()
        {
            return String.Format("{0}", conditionInfo.ConditionName);
        }

        public static AppCondition CreateSimpleConditionNoParam(string command)
        {
            return CreateSimpleConditionNoParam(command, 0);
        }

        public static AppCondition CreateSimpleConditionNoParam(string command, int versionNumber)
        {
            AppConditionInfo ddeAppCommandDescriptor = new AppConditionInfo(command, versionNumber);
            return ddeAppCommandDescriptor.CreateEmptyCondition();
        }

        public override bool Equals(object obj)
        {
            AppCondition other = obj as AppCondition;

            if (other == null)
            {
                return false;
            }

            if (!Object.Equals(this.conditionInfo, other.conditionInfo))
            {
                return false;
            }

            if (!Object.Equals(this.parameters, other.parameters))
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            // If either field is null, this throws, although Equals tolerates null.
            return conditionInfo.GetHashCode() + parameters.GetHashCode();
        }

    }
}
