using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Rcm data
    /// </summary>
    public class Rcm
    {
        /// <summary>
        /// Rcm ctor
        /// </summary>
        /// <param name="geomap">Geomap Data</param>
        /// <param name="regions">Region's endpointdata.</param>
        [JsonConstructor]
        public Rcm(ICollection<Geomap> geomap, ICollection<Region> regions)
        {
            // Geomap is searched first with the caller's geo name, then Regions is searched with
            // the region name found there.
            Geomap = geomap;
            Regions = regions;
        }

        /// <summary>
        /// Geomap
        /// </summary>
        [JsonRequired]
        public ICollection<Geomap> Geomap { get; }

        /// <summary>
        /// The collection of service endpoints categorized by region.
        /// </summary>
        [JsonRequired]
        public ICollection<Region> Regions { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
