using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// PubNub endpoint data
    /// </summary>
    public class PubNub
    {
        /// <summary>
        /// Pubnub ctor
        /// </summary>
        /// <param name="origin">PubNub endpoint data</param>
        [JsonConstructor]
        public PubNub(Origin origin)
        {
            // Required, so a "pubNub" object without "origin" makes the whole configuration fail
            // to parse.
            Origin = origin;
        }

        /// <summary>
        /// PubNub endpoint data
        /// </summary>
        [JsonRequired]
        public Origin Origin { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
