/*
 * Lets JavaScriptSerializer read and write Dictionary<string, object> values by copying the
 * entries into a new dictionary in each direction.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace R3.Avalanche.Types
{
    public class DictionaryJavaScriptConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            return new Dictionary<string, object>(dictionary);
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            // The cast throws InvalidCastException for any object that is not a Dictionary<string,
            // object>, the one type listed in SupportedTypes.
            return new Dictionary<string, object>((Dictionary<string, object>)obj);
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new Type[] { typeof(Dictionary<string, object>) };
            }
        }
    }
}
