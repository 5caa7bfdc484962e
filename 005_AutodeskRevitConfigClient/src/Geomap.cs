using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Geomap data
    /// </summary>
    public class Geomap
    {
        /// <summary>
        /// Geomap ctor
        /// </summary>
        /// <param name="name">Geo name</param>
        /// <param name="region">Geo region</param>
        [JsonConstructor]
        public Geomap(string name, string region)
        {
            // A geomap entry maps a geo name, as passed by callers, to the Name of a Region entry.
            Name = name;
            Region = region;
        }

        /// <summary>
        /// Name of geo
        /// </summary>
        [JsonRequired]
        public string Name { get; }

        /// <summary>
        /// Region of geo
        /// </summary>
        [JsonRequired]
        public string Region { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
