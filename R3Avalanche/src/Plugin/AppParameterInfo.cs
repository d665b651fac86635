/*
 * Describes one application parameter: its name, value type, default, usage hint and, for enum
 * parameters, the allowed choices. Instances come from the typed Create*Parameter factories, the
 * copying constructor or deserialization. The factories and the copying constructor all end in the
 * private five-argument constructor, which replaces null choices with an empty array.
 * Serialization writes and reads the five fields under fixed "AppParameterInfo_" keys through the
 * Versioning wrapper, so both sides must keep those key names matched. Equals and GetHashCode
 * combine all five fields, and Equals treats null and empty choices alike.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// Represents general information about an application parameter.
    /// </summary>
    [Serializable]
    public struct AppParameterInfo : ISerializable
    {
        private string paramName;
        private AppParameterType appParameterType;
        private object defaultValue;
        private string usageHint;
        /// <summary>
        /// Null only in default(AppParameterInfo) or when deserialized data held null, since every
        /// constructor path else stores at least an empty array; this is why Choices and Equals
        /// still guard against null.
        /// </summary>
        private object[] choices;

        /// <summary>
        /// Deserialization constructor paired with GetObjectData; reads go through the wrapper
        /// returned by Versioning.GetDeserializer rather than the raw SerializationInfo.
        /// </summary>
        public AppParameterInfo(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppParameterInfo));

            this.paramName = info.GetString("AppParameterInfo_paramName");
            this.appParameterType = (AppParameterType)info.GetValue("AppParameterInfo_appParameterType", typeof(AppParameterType));
            // Read back as object, so the boxed default returns with whatever runtime type was
            // stored, such as int, bool or string.
            this.defaultValue = info.GetValue("AppParameterInfo_defaultValue", typeof(object));
            this.usageHint = info.GetString("AppParameterInfo_usageHint");
            this.choices = (object[])info.GetValue("AppParameterInfo_choices", typeof(object[]));
        }

        /// <summary>
        /// Writes the same five keys the deserialization constructor reads; renaming a key on only
        /// one side leaves data written under the old name unreadable by that key.
        /// </summary>
        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppParameterInfo));

            info.AddValue("AppParameterInfo_paramName", paramName);
            info.AddValue("AppParameterInfo_appParameterType", appParameterType);
            info.AddValue("AppParameterInfo_defaultValue", defaultValue);
            info.AddValue("AppParameterInfo_usageHint", usageHint);
            info.AddValue("AppParameterInfo_choices", choices);
        }

        /// <summary>
        /// Each typed factory boxes its default into the object field and records the matching
        /// AppParameterType; these factories pass no choices, so Choices ends up empty.
        /// </summary>
        public static AppParameterInfo CreateStringParameter(string paramName, string defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.String, defaultValue, usageHelp);
        }

        public static AppParameterInfo CreateIntegerParameter(string paramName, int defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.Integer, defaultValue, usageHelp);
        }

        public static AppParameterInfo CreateBooleanParameter(string paramName, bool defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.Boolean, defaultValue, usageHelp);
        }

        public static AppParameterInfo CreateDoubleParameter(string paramName, double defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.Double, defaultValue, usageHelp);
        }

        public static AppParameterInfo CreateDateTimeParameter(string paramName, DateTime defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.DateTime, defaultValue, usageHelp);
        }

        public static AppParameterInfo CreateTimeSpanParameter(string paramName, TimeSpan defaultValue, string usageHelp)
        {
            return new AppParameterInfo(paramName, AppParameterType.TimeSpan, defaultValue, usageHelp);
        }

        /// <summary>
        /// Builds the choices from every name T declares and the default from T's ToString, then
        /// defers to the string overload for validation; a combined flags value whose ToString is
        /// "A, B" matches no single declared name.
        /// </summary>
        public static AppParameterInfo CreateEnumParameter<T>(string paramName, T defaultValue, string usageHelp)
        {
            Type enumType = typeof(T);
            // A runtime check, since T carries no enum constraint; an int T, for example, throws
            // here before any names are read.
            if (!enumType.IsEnum)
                throw new ArgumentException(string.Format("Type {0} is not an enum type.", enumType));

            string[] choices = Enum.GetNames(enumType);
            string defaultString = defaultValue.ToString();

            return CreateEnumParameter(paramName, choices, defaultString, usageHelp);
        }

        public static AppParameterInfo CreateEnumParameter(string paramName, string[] choices, string defaultValue, string usageHelp)
        {
            // Null choices become an empty array, so the default check below runs against no
            // choices at all.
            choices = choices ?? new string[0];

            Set<string> choicesSet = new Set<string>(choices);
            // Duplicates are detected when the set's Count falls below the array length, for
            // example a Count of 1 against {"Low","Low"} of length 2.
            if (choicesSet.Count != choices.Length)
                throw new ArgumentException("The given choices is not unique.");

            if (!choicesSet.Contains(defaultValue))
                throw new ArgumentException(string.Format("The default value of enum ({0}) is not valid.", defaultValue));

            // The stored choices come from the set's ToArray, not the caller's array, so their
            // order is the order the set yields.
            return new AppParameterInfo(paramName, AppParameterType.Enum, defaultValue, usageHelp, (object[])choicesSet.ToArray());
        }

        private AppParameterInfo(string paramName, AppParameterType appParameterType, object defaultValue, string usageHelp)
            : this(paramName, appParameterType, defaultValue, usageHelp, null)
        {
        }

        /// <summary>
        /// Every non-deserializing path ends here; null choices become an empty array so instances
        /// built this way never hold null choices.
        /// </summary>
        private AppParameterInfo(string paramName, AppParameterType appParameterType, object defaultValue, string usageHelp, object[] choices)
        {
            this.choices = choices ?? new object[0];

            this.paramName = paramName;
            this.appParameterType = appParameterType;
            this.defaultValue = defaultValue;
            this.usageHint = usageHelp;
        }

        /// <summary>
        /// Copies the fields one by one; the choices array reference is passed along, so the copy
        /// and the source share one array.
        /// </summary>
        public AppParameterInfo(AppParameterInfo paramInfo)
            : this(paramInfo.paramName, paramInfo.appParameterType, paramInfo.defaultValue, paramInfo.usageHint, paramInfo.choices)
        {
        }

        /// <summary>
        /// The name of this parameter.
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
        }

        /// <summary>
        /// The type of this paramter (int, string...).
        /// </summary>
        public AppParameterType AppParameterType
        {
            get { return appParameterType; }
        }

        /// <summary>
        /// The default value of this parameter if the user didn't overwrite it.
        /// </summary>
        public object DefaultValue
        {
            get { return defaultValue; }
        }

        /// <summary>
        /// The usage hint that will be shown to the user.
        /// </summary>
        public string UsageHint
        {
            get { return usageHint; }
        }

        /// <summary>
        /// The choices of this enum parameter if AppParameterType = Enum, otherwise an empty array.
        /// </summary>
        public object[] Choices
        {
            // The fallback covers default(AppParameterInfo) and deserialized nulls, and hands out
            // a new empty array on each call.
            get { return choices ?? new object[0]; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AppParameterInfo))
                return false;

            AppParameterInfo param = (AppParameterInfo)obj;

            if (!object.Equals(paramName, param.paramName))
                return false;

            if (!object.Equals(appParameterType, param.appParameterType))
                return false;

            // object.Equals compares boxed defaults by value and type: boxed int 5 equals boxed
            // int 5 but not boxed long 5.
            if (!object.Equals(defaultValue, param.defaultValue))
                return false;

            if (!object.Equals(usageHint, param.usageHint))
                return false;

            // Null choices on either side count as empty, so a default struct equals an otherwise
            // identical instance that has no choices.
            if (!StructureUtils.IsArrayEquals(choices ?? new object[0], param.choices ?? new object[0]))
                return false;

            return true;
        }

        /// <summary>
        /// Sums the field hashes; a null defaultValue or usageHint adds nothing to the total.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = paramName.GetHashCode();
            hash += appParameterType.GetHashCode();
            if (defaultValue != null)
                hash += defaultValue.GetHashCode();
            if (usageHint != null)
                hash += usageHint.GetHashCode();
            if (choices != null)
                for (int i = 0; i < choices.Length; i++)
                    hash += choices[i].GetHashCode() * i.GetHashCode();

            return hash;
        }
    }
}
