using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Where a model is cached: the project location that holds its version files, and the cache
    /// locations that hold its resources, each in a folder per episode.
    /// </summary>
    public class CacheModelMetadata
    {
        public CacheModelMetadata(string projectLocation, string projectGuid, string modelGuid, string region, string cacheLocation,
            Maybe<ControlledLinkInformation> controlledLinkInformation)
        {
            ProjectLocation = projectLocation;
            ProjectGuid = projectGuid;
            ModelGuid = modelGuid;
            Region = region;
            CacheLocations = new List<string> { cacheLocation };
            ControlledLinkInformation = controlledLinkInformation;
        }

        public List<string> CacheLocations { get; }

        public string ProjectLocation { get; }

        public string ProjectGuid { get; }

        public string ModelGuid { get; }

        public string Region { get; }

        public Maybe<ControlledLinkInformation> ControlledLinkInformation { get; }

        public void LogCacheLocations(string caller)
        {
            ApplicationServices.Context.GetLogger().Info($"{caller}: model {ModelGuid} is cached in {string.Join(", ", CacheLocations)}");
        }

        /// <summary>
        /// The path of the resource file in each cache location.
        /// </summary>
        public List<string> GetCacheModelResourceLocations(string resourceFileName) =>
            CacheLocations.Select(location => Path.Combine(location, resourceFileName)).ToList();
    }
}
