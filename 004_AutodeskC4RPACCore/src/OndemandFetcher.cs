using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Reads, while the client syncs, the versions after the client's own one (major, minor,
    /// episode and client model of its context) and downloads the resources that the client has
    /// not asked for itself (its RequestStream activities). The fetch has converged with the
    /// client's sync once the client has asked for every resource of the read.
    /// </summary>
    public class OndemandFetcher : IOndemandFetcher
    {
        private const string PacUsername = "PAC";
        /// <summary>
        /// Passed to DownloadBatch as its degree of parallelism.
        /// </summary>
        private const int NumberOfParallelTasks = 2;

        private readonly IExecutionContext _context;
        private readonly Maybe<string> _versionUrn;
        /// <summary>
        /// Only the keys are read. Every stored value is true.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _streamsDownloadedByRevit = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts empty, so HasConvergedWithRevitSync is false until BeginReadData returns
        /// resources.
        /// </summary>
        private HashSet<string> _resourcesOfRead = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private ModelDataAccessToken _accessToken;

        public OndemandFetcher(IExecutionContext context, string projectGuid, string modelGuid, string majorVersion, string minorVersion,
            string episodeGuid, string clientModelGuid, string readOption, string region, Maybe<string> versionUrn)
        {
            _context = context;
            ProjectGuid = projectGuid;
            ModelGuid = modelGuid;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            EpisodeGuid = episodeGuid;
            ClientModelGuid = clientModelGuid;
            ReadOption = readOption;
            Region = region;
            _versionUrn = versionUrn;
        }

        public string ProjectGuid { get; }
        public string ModelGuid { get; }
        public string MajorVersion { get; }
        public string MinorVersion { get; }
        public string EpisodeGuid { get; }
        public string ClientModelGuid { get; }
        public string ReadOption { get; }
        public string Region { get; }

        public void AddStreamDownloadedByRevit(string stream) => _streamsDownloadedByRevit[stream] = true;

        /// <summary>
        /// A read with no resources never converges. File names match without regard to case on
        /// both sides.
        /// </summary>
        public bool HasConvergedWithRevitSync() =>
            _resourcesOfRead.Count > 0 && _resourcesOfRead.All(_streamsDownloadedByRevit.ContainsKey);

        private ServiceModelSessionToken Session()
        {
            // Each call builds a fresh token with a new GUID, so every download in ReadData
            // carries its own.
            var session = new ServiceModelSessionToken(new ModelIdentity(new GUIDValue(Guid.Parse(ModelGuid))), PacUsername, PacAuth.Instance.OxygenUserId,
                PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, ProjectGuid);
            if (_versionUrn.HasValue)
            {
                session.ModelVersionUrn = _versionUrn.Value;
            }
            session.ModelLocation = new ModelLocation(string.Empty, string.Empty, ModelLocationType.Temporary, Region);
            return session;
        }

        /// <summary>
        /// The versions after the client's, or null when there is nothing newer.
        /// </summary>
        public ModelDataResourceMap BeginReadData()
        {
            // int.Parse and Guid.Parse throw on malformed input before any request is sent.
            var from = new ModelVersion(new VersionNumber(int.Parse(MajorVersion), int.Parse(MinorVersion)),
                new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(Guid.Parse(EpisodeGuid))), new GUIDValue(Guid.Parse(ClientModelGuid))));
            // An unknown read option, matched without regard to case, falls back to AllResources.
            // The read spans up to MaxModelVersion.
            var request = new BeginReadDataRequestMessage
            {
                SessionToken = Session(),
                RequestedVersionFrom = from,
                RequestedVersionTo = ModelVersion.MaxModelVersion,
                ReadOption = Enum.TryParse<ReadDataOption>(ReadOption, true, out var option) ? option : ReadDataOption.AllResources
            };
            using (var proxy = PacUtils.BuildBufferedClientProxy(Region))
            {
                var response = proxy.Proxy.BeginReadDataAsync(request).GetAwaiter().GetResult();
                _accessToken = response.DataAccessToken;
                // The token is kept even when it signals no update, and EndReadData then skips its
                // call.
                if (_accessToken == null || _accessToken.Equals(ModelDataAccessToken.ModelDataAccessNoUpdateToken))
                {
                    return null;
                }
                // Replaces the previous read's set, so convergence is judged only against the
                // latest read.
                _resourcesOfRead = new HashSet<string>(response.ModelDataResourceMap.Values.SelectMany(v => v.Select(r => r.Key.ResourceFileName)), StringComparer.OrdinalIgnoreCase);
                return response.ModelDataResourceMap;
            }
        }

        public void ReadData(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList, CacheModelMetadata cacheMetadata, EpisodeGuid episodeGuid)
        {
            // Resources Revit has already asked for are skipped. A stream Revit reports after this
            // filter runs is still fetched.
            var wanted = resourceList.Where(r => !_streamsDownloadedByRevit.ContainsKey(r.Key.ResourceFileName)).ToList();
            var helper = new ResourceDownloadHelper(wanted.Select(r => r.Key).ToList(), _accessToken, _context);
            var results = new ConcurrentDictionary<ModelDataResourceInfo, PacStatusCode>();
            helper.DownloadBatch(wanted.Select(r => new ResourceToDownload
            {
                EpisodeGuid = episodeGuid,
                LocationsThatNeedFile = cacheMetadata.GetCacheModelResourceLocations(r.Key.ResourceFileName),
                ResourceInfo = r.Key,
                SessionToken = Session()
            }).ToList(), results, NumberOfParallelTasks);
            // Counts only FETCH_SUCCESS results, against the filtered count rather than the full
            // resource list.
            _context.GetLogger().Info($"On-demand read of episode {episodeGuid.GUIDValue.GUID}: {results.Count(r => r.Value == PacStatusCode.FETCH_SUCCESS)} of {wanted.Count} resources downloaded.");
        }

        public void EndReadData()
        {
            // Uses the same check as BeginReadData, so a read that returned null is never ended.
            if (_accessToken == null || _accessToken.Equals(ModelDataAccessToken.ModelDataAccessNoUpdateToken))
            {
                return;
            }
            using (var proxy = PacUtils.BuildBufferedClientProxy(Region))
            {
                // Sends a fresh session token, not the one that began the read.
                proxy.Proxy.EndReadDataAsync(Session(), _accessToken, Guid.Empty).GetAwaiter().GetResult();
            }
        }
    }
}
