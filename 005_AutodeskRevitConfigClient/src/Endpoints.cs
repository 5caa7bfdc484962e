using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO
    /// <summary>
    /// Endpoints
    /// </summary>
    public class Endpoints
    {
        /// <summary>
        /// Endpoints ctor
        /// </summary>
        /// <param name="gateway">rcm-definition</param>
        /// <param name="mgmt">BCS-Project</param>
        /// <param name="model">Model Exchange</param>
        /// <param name="versioning">Details</param>
        /// <param name="modelPermissions">Model Permissions</param>
        [JsonConstructor]
        public Endpoints(Endpoint gateway, Endpoint mgmt, Endpoint model, Endpoint versioning, Endpoint modelPermissions)
        {
            // All five endpoints are [JsonRequired], so a region missing any of them makes the
            // whole configuration fail to parse, not just that service.
            Model = model;
            ModelPermissions = modelPermissions;
            Mgmt = mgmt;
            Gateway = gateway;
            Versioning = versioning;
        }

        /// <summary>
        /// Model_Exchange endpoint
        /// </summary>
        [JsonRequired]
        public Endpoint Model { get; }

        /// <summary>
        /// Model_Permissions endpoint
        /// </summary>
        [JsonRequired]
        public Endpoint ModelPermissions { get; }

        /// <summary>
        /// Service mgmt endpoint
        /// </summary>
        [JsonRequired]
        public Endpoint Mgmt { get; }

        /// <summary>
        /// gateway endpoint
        /// </summary>
        [JsonRequired]
        public Endpoint Gateway { get; }

        /// <summary>
        /// Versioning endpoint
        /// </summary>
        [JsonRequired]
        public Endpoint Versioning { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
