/*
 * Applies the library's JSON conventions in one place: null values are left out, unknown members
 * are ignored, and property names and enum text are camel-cased. The static constructor applies
 * these to a new JsonMediaTypeFormatter and exposes that formatter's settings object as
 * DefaultSerializerSettings.
 */
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Autodesk.Dorvanex.Net
{
    public static class Serialization
    {
        static Serialization()
        {
            var formatter = new JsonMediaTypeFormatter();
            SetDefaultJsonSerializerSettings(formatter);
            DefaultSerializerSettings = formatter.SerializerSettings;
        }

        public static JsonSerializerSettings DefaultSerializerSettings { get; private set; }

        public static void SetDefaultJsonSerializerSettings(JsonSerializerSettings settings)
        {
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            // Converters.Add appends, so calling this twice on the same settings adds a second
            // enum converter.
            settings.Converters.Add(new StringEnumConverter { CamelCaseText = true });
        }

        public static void SetDefaultJsonSerializerSettings(JsonMediaTypeFormatter formatter)
        {
            SetDefaultJsonSerializerSettings(formatter.SerializerSettings);
        }
    }
}
