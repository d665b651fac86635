using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using System.ComponentModel;

namespace R3.Avalanche.Plugin
{
    [Serializable()]
    public sealed class AppCommandInfo : ISerializable
    {
        /// <summary>
        /// The name is readonly and is checked to be non-empty by the four-argument constructor.
        /// The deserializing constructor skips that check.
        /// </summary>
        private readonly string commandName;
        private string description;
        [OptionalField()]
        private string helpUsage;
        [OptionalField()]
        private int versionNumber = 0;

        /// <summary>
        /// Create a new command with empty descriptions.
        /// </summary>
        /// <param name="commandName">The name of the command.
        /// Command names must be unique within an assembly.
        /// Ideally they should be unique with in the world, since
        /// we use this as a way of finding a command executor</param>
        public AppCommandInfo(string commandName)
            : this(commandName, 0, "", "")
        {
        }

        /// <summary>
        /// Create a new command.
        /// </summary>
        /// <param name="commandName">The name of the command.
        /// Command names must be unique within an assembly.
        /// Ideally they should be unique with in the world, since
        /// we use this as a way of finding a command executor</param>
        /// <param name="description">A (semi) user friendly description of
        /// what the command is.</param>
        /// <param name="helpUsage">A more thorough explanation of how the command
        /// works and what it does</param>
        public AppCommandInfo(string commandName, string description, string helpUsage)
            : this(commandName, 0, description, helpUsage)
        {
        }

        /// <summary>
        /// Create a new command with empty descriptions.
        /// </summary>
        /// <param name="commandName">The name of the command.
        /// Command names must be unique within an assembly.
        /// Ideally they should be unique with in the world, since
        /// we use this as a way of finding a command executor</param>
        /// <param name="versionNumber">The version number of the command.
        /// This MUST be either 0 (zero) or a "small" increment (1).
        /// </param>
        public AppCommandInfo(string commandName, int versionNumber)
            : this(commandName, versionNumber, "", "")
        {
        }

        /// <summary>
        /// This field is declared after the constructors but initialized before any of them run.
        /// The copy and deserializing constructors replace it.
        /// </summary>
        private Dictionary<string, AppParameterInfo> paramSpecs = new Dictionary<string, AppParameterInfo>();

        /// <summary>
        /// Create a new command.
        /// </summary>
        /// <param name="commandName">The name of the command.
        /// Command names must be unique within an assembly.
        /// Ideally they should be unique with in the world, since
        /// we use this as a way of finding a command executor</param>
        /// <param name="description">A (semi) user friendly description of
        /// what the command is.</param>
        /// <param name="helpUsage">A more thorough explanation of how the command
        /// works and what it does</param>
        /// <param name="versionNumber">The version number of the command.
        /// This MUST be either 0 (zero) or a "small" increment (1).
        /// </param>
        public AppCommandInfo(string commandName, int versionNumber, string description, string helpUsage)
        {
            // A null or empty name is rejected here. That covers every constructor except the copy
            // and deserializing ones that bypass the chain.
            if (string.IsNullOrEmpty(commandName))
            {
                throw new ArgumentException("Command name can not be empty.");
            }
            this.commandName = commandName;
            this.description = description;
            this.helpUsage = helpUsage;
            this.versionNumber = versionNumber;
        }

        public AppCommandInfo(AppCommandInfo other)
            : this(other.commandName, other.versionNumber, other.description, other.helpUsage)
        {
            // Now we just need to clone the parameters
            this.paramSpecs = new Dictionary<string, AppParameterInfo>();

            // The chained constructor has already dereferenced other, so this null check can never
            // be reached.
            if (other == null)
            {
                throw new ArgumentException("Cannot clone a null AppCommandInfo");
            }

            if (other.paramSpecs == null)
            {
                throw new ArgumentException("Cannot clone an AppCommandInfo with null param specs");
            }

            foreach (KeyValuePair<string, AppParameterInfo> param in other.paramSpecs)
            {
                // Each parameter spec is deep-copied, so changing the copy does not change the
                // source.
                this.paramSpecs[param.Key] = new AppParameterInfo(param.Value);
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Fields missing from older saved data get defaults: no specs, empty text, and version -1.
        /// The -1 is distinct from any version a constructor would set.
        /// </summary>
        public AppCommandInfo(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppCommandInfo));

            this.commandName = info.GetString("AppCommandInfo_commandName");
            this.paramSpecs = (Dictionary<string, AppParameterInfo>)info.GetValue("AppCommandInfo_paramSpecs",
                                                typeof(Dictionary<string, AppParameterInfo>),
                                                new Dictionary<string, AppParameterInfo>());
            description = info.GetString("AppCommandInfo_description", "");
            helpUsage = info.GetString("AppCommandInfo_helpUsage", "");
            versionNumber = info.GetInt32("AppCommandInfo_versionNumber", -1);
        }
        /// <summary>
        /// The key strings must stay equal to the ones the deserializing constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppCommandInfo));
            info.AddValue("AppCommandInfo_commandName", commandName);
            info.AddValue("AppCommandInfo_paramSpecs", this.paramSpecs);
            info.AddValue("AppCommandInfo_description", description);
            info.AddValue("AppCommandInfo_helpUsage", helpUsage);
            info.AddValue("AppCommandInfo_versionNumber", versionNumber);
        }
        #endregion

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
        private void registerParameter(AppParameterInfo param)
        {
            if (this.paramSpecs.ContainsKey(param.ParamName))
            {
                throw new ArgumentException(String.Format("Parameter name {0} already exists.", param.ParamName));
            }
            this.paramSpecs[param.ParamName] = param;
        }

        /// <summary>
        /// Add a sequence of parameters to this object.
        /// </summary>
        /// <param name="parameters">A set of (possibly zero) additional
        /// parameters specifying the settings for this command.</param>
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

        public string CommandName
        {
            get { return commandName; }
        }

        public ReadOnlyCollection<AppParameterInfo> ReadOnlyParameters
        {
            // This wraps a snapshot list, so later parameter additions do not show up in a
            // collection already returned.
            get { return new ReadOnlyCollection<AppParameterInfo>(new List<AppParameterInfo>(paramSpecs.Values)); }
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
        /// Create an "empty" version of this command. The command does not have
        /// any known values, everything is set to default values.
        /// </summary>
        public AppCommand CreateEmptyCommand()
        {
            return new AppCommand(this);
        }

        public bool Equals(AppCommandInfo obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            // The paramSpecs dictionaries are compared by content, so two infos built separately
            // with the same parameters are equal.
            return Equals(obj.commandName, this.commandName)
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
            if (obj.GetType() != typeof(AppCommandInfo)) return false;
            return Equals((AppCommandInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (commandName != null ? commandName.GetHashCode() : 0);
                // The hash uses the dictionary size, which is consistent with the content comparison
                // in Equals.
                result = (result * 397) ^ (paramSpecs != null ? paramSpecs.Count : 0);
                result = (result * 397) ^ (description != null ? description.GetHashCode() : 0);
                result = (result * 397) ^ (helpUsage != null ? helpUsage.GetHashCode() : 0);
                result = (result * 397) ^ versionNumber;
                return result;
            }
        }

    }

    [Serializable()]
    public sealed class AppCommand : ISerializable
    {
        private AppCommandInfo commandInfo;
        private AppParameterValues parameters;

        public AppCommand(AppCommandInfo commandInfo)
        {
            this.commandInfo = commandInfo;
            // The parameters start at the spec defaults. The command keeps a reference to the info
            // it was given.
            this.parameters = new AppParameterValues(commandInfo.ReadOnlyParameters);
        }

        public AppCommand(AppCommand command)
        {
            // Cloning deep-copies the info into a new paramSpecs dictionary with the same
            // contents as the source.
            this.commandInfo = new AppCommandInfo(command.commandInfo);
            this.parameters = new AppParameterValues(command.parameters);
        }

        #region ISerializable Members

        public AppCommand(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppCommand));

            // If the info is missing or cannot be cast, the result is null, which is replaced
            // below so that CommandName and the other accessors never see null.
            this.commandInfo = info.GetValue("AppCommand_commandInfo", typeof(AppCommandInfo), null) as AppCommandInfo;
            // If no parameters were saved, the command gets an empty set, which has no known
            // parameters.
            this.parameters = (AppParameterValues)info.GetValue("AppCommand_parameters", typeof(AppParameterValues), new AppParameterValues());

            if (this.commandInfo == null)
            {
                // A placeholder info stands in for a command that could not be loaded. Its saved
                // parameters are kept unchanged.
                this.commandInfo = new AppCommandInfo("CommandNotSupported", "This simulated application side effect is no longer supported by your plug-in. Either replace it with a newer supported side effect, or return to an earlier version of your plug-in", "Contact Obnotix for more information");
            }
        }
        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppCommand));
            // The key strings must stay equal to the ones the deserializing constructor reads.
            info.AddValue("AppCommand_commandInfo", this.commandInfo);
            info.AddValue("AppCommand_parameters", parameters);

        }
        #endregion

        public string CommandName
        {
            get { return this.commandInfo.CommandName; }
        }

        public AppParameterValues Parameters
        {
            get { return parameters; }
            set { this.parameters = value; }
        }

        public string Description
        {
            get { return this.commandInfo.Description; }
        }

        public string HelpUsage
        {
            get { return this.commandInfo.HelpUsage; }
        }

        public int VersionNumber
        {
            get { return this.commandInfo.VersionNumber; }
        }

        /// <summary>
        /// Return some meaninful string representation of this command.
        /// </summary>
        /// <returns>Some meaningful string representation of this command.</returns>
        public override string ToString()
        {
            // Unlike AppCondition, this shows the description rather than the name, so it is empty
            // when no description was given.
            return String.Format("{0}", commandInfo.Description);
        }

        public static AppCommand CreateSimpleCommandNoParam(string command)
        {
            return CreateSimpleCommandNoParam(command, 0);
        }

        public static AppCommand CreateSimpleCommandNoParam(string command, int versionNumber)
        {
            AppCommandInfo ddeAppCommandDescriptor = new AppCommandInfo(command, versionNumber);
            return ddeAppCommandDescriptor.CreateEmptyCommand();
        }

        public override bool Equals(object obj)
        {
            AppCommand other = obj as AppCommand;

            if (other == null)
            {
                return false;
            }

            if (!Object.Equals(this.commandInfo, other.commandInfo))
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
            return commandInfo.GetHashCode() + parameters.GetHashCode();
        }

    }
}
