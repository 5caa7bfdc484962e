using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Region  data
    /// </summary>
    public class Region
    {
        /// <summary>
        /// Region ctor
        /// </summary>
        /// <param name="name">Region name</param>
        /// <param name="endpoints">Endpoints</param>
        /// <param name="s3">S3 data</param>
        [JsonConstructor]
        public Region(string name, Endpoints endpoints, S3 s3)
        {
            // Name is the key that Geomap.Region entries refer to.
            Name = name;
            Endpoints = endpoints;
            S3 = s3;
        }

        /// <summary>
        /// Name of region
        /// </summary>
        [JsonRequired]
        public string Name { get; }

        /// <summary>
        /// Endpoints data
        /// </summary>
        [JsonRequired]
        public Endpoints Endpoints { get; }

        /// <summary>
        /// S3 data
        /// </summary>
        [JsonRequired]
        public S3 S3 { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
