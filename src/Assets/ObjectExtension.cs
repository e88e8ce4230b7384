/*
 * Turns an object's public readable properties into name/value string pairs, the form
 * GetJsonResponseAsync sends as request data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welnevel.Ags.Services.Assets
{
    public static class ObjectExtension
    {
        public static IList<KeyValuePair<string, string>> ToKeyValuePairs(this object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Null-valued properties are dropped, and each name gets a lowercase first letter, so
            // ReplicaID becomes "replicaID". Two properties that differ only in that letter, such
            // as Foo and foo, make ToDictionary throw ArgumentException.
            var props =
                value.GetType().GetProperties()
                    .Where(x => x.CanRead)
                    .Where(x => x.GetValue(value, null) != null)
                    .ToDictionary(x => x.Name[0].ToString().ToLower() + x.Name.Substring(1), x => x.GetValue(value, null));

            var enumerablePropertyNames = props.Where(x => !(x.Value is string) && x.Value is System.Collections.IEnumerable).Select(x => x.Key).ToList();
            foreach (var item in enumerablePropertyNames)
            {
                var enumerableType = props[item].GetType();
                var elemType = enumerableType.IsGenericType ? enumerableType.GetGenericArguments()[0] : enumerableType.GetElementType();
                // Arrays and generic collections of primitives or strings become comma lists; for
                // example, int[] {1, 2} gives "1,2". Other values use their own ToString.
                if (elemType.IsPrimitive || elemType == typeof(string))
                {
                    var val = props[item] as System.Collections.IEnumerable;
                    props[item] = string.Join(",", val.Cast<object>());
                }
            }
            return props.Select(x => new KeyValuePair<string, string>(x.Key, x.Value.ToString())).ToList();
        }
    }
}
