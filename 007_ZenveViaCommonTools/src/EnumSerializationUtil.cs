using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZenveVia.Common.Tools
{
    public static class EnumSerializationUtil
    {
        /// <summary>
        /// Serializes the value as its EnumMember attribute. If none is found, the name is returned.
        /// </summary>
        public static string Serialize<T>(Enum value) where T: struct
        {
            // T must be the enum type of value; the value is looked up by name on T.
            var type = typeof(T);
            var name = Enum.GetName(type, value);

            // A value without a defined name serializes as "0", not its number.
            if (string.IsNullOrWhiteSpace(name))
                return 0.ToString();

            // Only a field that exists is read, then its EnumMember text is used when present.
            var fieldInfo = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            if (fieldInfo == null)
                return name;

            var attr = fieldInfo.GetCustomAttribute(typeof(EnumMemberAttribute)) as EnumMemberAttribute;

            return attr != null ? attr.Value : name;
        }

        /// <summary>
        /// Deserializes the value into the enumeration. If the value or its name isn't found, the default is returned.
        /// </summary>
        public static T Deserialize<T>(string value) where T: struct
        {
            // Serialized forms are tried first, then the plain name or number is parsed. A number
            // that is not defined still parses. Null or unknown text gives default(T).
            foreach (var enumValue in Enum.GetValues(typeof(T)))
            {
                if (value == Serialize<T>((Enum)enumValue))
                {
                    return (T)enumValue;
                }
            }
                
            if (Enum.TryParse(value, out T result))
            {
                return result;
            }
            return default(T);
        }
    }
}
