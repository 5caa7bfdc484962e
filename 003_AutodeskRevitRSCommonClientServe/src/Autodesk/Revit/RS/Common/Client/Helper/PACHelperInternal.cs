/*
 * Converts a server resource map into the cache's per-version records, keyed by version number,
 * each holding its episode GUID and resource file names.
 */
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    /// <summary>
    /// ResourceNames is null when only the GUID was read back from the version file.
    /// </summary>
    internal struct CacheModelVersion
    {
        public int Number;
        public Guid Guid;
        public List<string> ResourceNames;

        /// <summary>
        /// Rebuilds a model version from the number and GUID, with an invalid second GUID, the same
        /// shape the cache manager reports.
        /// </summary>
        public ModelVersion ToModelVersion()
        {
            return new ModelVersion(
                new VersionNumber(Number),
                new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(Guid)), GUIDValue.Invalid));
        }
    }

    internal class CacheModelVersionResourceMap : Dictionary<int, CacheModelVersion>
    {
        /// <summary>
        /// Returns null for a null map; keys that share a version number overwrite each other, so
        /// the last one wins.
        /// </summary>
        public static CacheModelVersionResourceMap CreateFrom(ModelDataResourceMap map)
        {
            CacheModelVersionResourceMap newMap = null;
            if (map == null)
            {
                return newMap;
            }

            newMap = new CacheModelVersionResourceMap();

            foreach (var key in map.Keys)
            {
                // model version in resource map is always the version from which you start reading data
                newMap[key.Version.Version] = new CacheModelVersion
                {
                    Number = key.Version.Version,
                    Guid = key.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID,
                    ResourceNames = map[key].Select(entry => entry.Key.ResourceFileName).ToList(),
                };
            }
            return newMap;
        }
    }
}
