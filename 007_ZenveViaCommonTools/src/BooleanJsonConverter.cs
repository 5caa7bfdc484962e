using System;
using Newtonsoft.Json;

namespace ZenveVia.Common.Tools
{
    //[JsonObject] shouldn't be used for read only converter
    public class BooleanJsonConverter : JsonConverter 
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        /// <summary>
        /// True-False can also be returned in different forms such as 1-0, true-false, y-n, yes-no
        /// This json converter makes it work all of these returning as a standard C# bool
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Throws if the token value is null, as with a JSON null. Text is matched after
            // lower-casing and trimming.
            switch (reader.Value.ToString().ToLower().Trim())
            {
                case "true":
                case "yes":
                case "y":
                case "1":
                    return true;
                case "false":
                case "no":
                case "n":
                case "0":
                    return false;
                default:
                    // Any other token falls back to a fresh default serializer, so this converter
                    // is not applied again.
                    return new JsonSerializer().Deserialize(reader, objectType);
            }
        }

        //writing isn't supported
        public override bool CanWrite => false;

        /// <summary>
        /// Never called, since CanWrite is false.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            
        }
    }
}
