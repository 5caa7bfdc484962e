using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Revit configuration
    /// </summary>
    public class RevitConfiguration
    {
        /// <summary>
        /// Revit configuration ctor
        /// </summary>
        /// <param name="rcm">Rcm data</param>
        /// <param name="pubnub">PubNub data</param>
        [JsonConstructor]
        public RevitConfiguration(Rcm rcm, PubNub pubnub)
        {
            // Both parts are required, so a payload missing either fails parsing and the wrapper
            // reports no configuration.
            Rcm = rcm;
            PubNub = pubnub;
        }

        /// <summary>
        /// Rcm data
        /// </summary>
        [JsonRequired]
        public Rcm Rcm { get; }

        /// <summary>
        /// PubNub data
        /// </summary>
        [JsonRequired]
        public PubNub PubNub { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
