#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NHibernate;
using R3.Avalanche.Utils;


#endregion

namespace R3.Avalanche.Database.NH
{
    public static class DBCopierUtils
    {
        #region Delegates

        /// <summary>
        /// A type defined to convert between datatype of source to datatype of destination.
        /// Uses the given sessions to obtain data.  This is useful for database connections
        ///  that have a dependency on other classes that they are tied to.  Although most
        ///  database designs do not allow such side effects.
        /// </summary>
        /// <param name="source">An open connection to the Source which would be a data transfer object from NU</param>
        /// <param name="destination">An open connection to the ISession which we are migrating from</param>
        /// <param name="sourceType">The Type instance of the input object which is the literal type of that class: (IE typeof(SimTypes.db_scenario))</param>
        /// <param name="sourceValue">Instance of the object we are trying to convert from</param>
        public delegate object DBTypeConverter(
          ISession source, ISession destination, Type sourceType, object sourceValue);

        #endregion

        #region Utility methods

        /// <summary>
        /// Copies every row of TInput from source to destination, one Save per row. It does not
        /// commit; that is left to the caller's transaction.
        /// </summary>
        public static void MigrateType<TInput, TOutput>(
          ISession source,
          ISession destination,
          Action rowProcessed,
          DBTypeConverter typeConverter)
          where TInput : class
          where TOutput : class
        {
            var sources = source.CreateCriteria<TInput>().List<TInput>();

            foreach (TInput src in sources)
            {
                // A null item in the list is treated as a fatal error rather than skipped.
                if (src == null) // Prevent bizzare crash if transaction is active
                {
                    Devel.DebuggerBreak();
                    throw new ArgumentException(string.Format(
                                            "An error has occurred while converting type {0} - all items are " +
                                                "null in the list", typeof (TInput).FullName));
                }
                TOutput dest = convertItem<TInput, TOutput>(
                  source, destination, src, typeConverter);
                destination.Save(dest);

                if (rowProcessed != null)
                {
                    rowProcessed();
                }
            }
        }

        /// <summary>
        /// Builds a new TOutput by copying, by name, every property that has both a getter and a
        /// setter. TOutput needs a public parameterless constructor.
        /// </summary>
        private static TOutput convertItem<TInput, TOutput>(
          ISession pg_session, ISession t_session, TInput pg_item, DBTypeConverter typeConverter)
          where TInput : class
          where TOutput : class
        {
            Type pg_class = typeof (TInput);
            Type t_class = typeof (TOutput);

            List<PropertyInfo> pg_properties =
              StructureUtils.Filter(pg_class.GetProperties(), prop => prop.CanRead && prop.CanWrite);
            List<PropertyInfo> t_properties =
              StructureUtils.Filter(t_class.GetProperties(), prop => prop.CanRead && prop.CanWrite);

            Dictionary<string, PropertyInfo> srcDictionary =
              StructureUtils.ConvertToDictionary(pg_properties, prop => prop.Name, prop => prop);
            Dictionary<string, PropertyInfo> dstDictionary =
              StructureUtils.ConvertToDictionary(t_properties, prop => prop.Name, prop => prop);

            TOutput result = (TOutput) t_class.GetConstructor(new Type[]{}).Invoke(new object[]{});

            foreach (var keyValuePair in srcDictionary)
            {
                // The name of the column to convert
                var key = keyValuePair.Key;
                // This is the column definition for the source database
                var source_property_info = keyValuePair.Value;
                // If the destination doesn't have the column, then fail
                if (!dstDictionary.ContainsKey(key))
                {
                    string message = string.Format("Type {0} doesn't have get/set property with name {1}", t_class.Name, key);
                    Devel.DebuggerBreak();
                    throw new ArgumentException(message);
                }
                // The type is read from the source property. With identical TInput and TOutput, as
                // every call in AvalancheDbCopier uses, it is the same as the target's.
                PropertyInfo destinationProperty = keyValuePair.Value;
                Type inputType = destinationProperty.PropertyType;
                object val = pg_item != null ? source_property_info.GetValue(pg_item, null) : null;
                // Only non-null values of non-built-in types go through the converter. Nullable
                // structs, DateTime and decimal are not primitive, so they reach it too.
                if (!isBuiltInType(inputType) && val != null)
                {
                    val = typeConverter(pg_session, t_session, inputType, val);
                    // A null result means the converter could not resolve the value, for example a
                    // referenced row not yet copied.
                    if (val == null)
                    {
                          throw new ArgumentException(string.Format(
                                                      "Error converting type {0}", inputType.Name));
                    }
                }
                dstDictionary[key].SetValue(result, val, null);
            }

            return result;
        }

        /// <summary>
        /// Treats primitives, enums, strings and byte arrays as built in.
        /// </summary>
        private static bool isBuiltInType(Type type)
        {
            if (type == typeof (byte[]))
            {
                return true;
            }
            if (type == typeof (string))
            {
                return true;
            }
            if (type.IsEnum)
            {
                return true;
            }
            return type.IsPrimitive;
        }

        #endregion
    }
}
