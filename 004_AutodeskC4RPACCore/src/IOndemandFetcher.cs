using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// OndemandFetcher interface.  Defines Ondemand fetcher api.
    /// This interface has one method to perform the actual on-demand work.
    /// This starts the whle pipe + OndemandStrategy
    /// </summary>
    public interface IOndemandFetcher
    {
        /// <summary>
        /// ProjectGuid
        /// </summary>
        string ProjectGuid { get; }

        /// <summary>
        /// Model
        /// </summary>
        string ModelGuid { get; }

        /// <summary>
        /// MajorVersion
        /// </summary>
        string MajorVersion { get; }

        /// <summary>
        /// MinorVersion
        /// </summary>
        string MinorVersion { get; }

        /// <summary>
        /// EpisdoeId
        /// </summary>
        string EpisodeGuid { get; }

        /// <summary>
        /// ClientMonikerId
        /// </summary>
        string ClientModelGuid { get; }

        /// <summary>
        /// Ondemand has to control the speed of data retrieval because
        /// it is on the revit critical path.
        /// This property will allow the context to say how the ondemand
        /// fetcher should behave: all SWCS, thumbnail only, area only, big datafile only, nothing
        /// </summary>
        string ReadOption { get; }

        /// <summary>
        /// Identifies the GeoRegion for a model
        /// </summary>
        string Region { get; }

        /// <summary>
        /// AddStreamDownloadedByRevit
        /// </summary>
        /// <param name="stream"></param>
        void AddStreamDownloadedByRevit(string stream);

        /// <summary>
        /// HasConvergedWithRevitSync
        /// </summary>
        /// <returns></returns>
        bool HasConvergedWithRevitSync();

        /// <summary>
        /// Get resource list from service and log error if any.
        /// </summary>
        /// <returns></returns>
        ModelDataResourceMap BeginReadData();

        /// <summary>
        /// For each resource to download, request cached object from cache manager
        /// if it is, return it and update metadata, otherwise synchronously download
        /// the resource and then push back stream and md to the caller
        /// </summary>
        /// <param name="resourceList"></param>
        /// <param name="cacheMetadata"></param>
        /// <param name="episodeGuid"></param>
        void ReadData(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
            CacheModelMetadata cacheMetadata, EpisodeGuid episodeGuid);

        /// <summary>
        /// Final stage or cleanup for read data
        /// </summary>
        void EndReadData();
    }
}
