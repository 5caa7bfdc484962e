using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Pubnub endpoint data
    /// </summary>
    public class Origin
    {
        /// <summary>
        /// Origin ctor
        /// </summary>
        /// <param name="host">Pubnub endpoint</param>
        [JsonConstructor]
        public Origin(string host)
        {
            // Host is stored as given; callers get it back verbatim from GetPubNubOrigin.
            Host = host;
        }

        /// <summary>
        /// Pubnub endpoint host
        /// </summary>
        [JsonRequired]
        public string Host { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
