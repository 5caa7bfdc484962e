using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.RevitServer.Storage;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// Downloads resources of a read from their signed URIs, through the storage provider that the
    /// settings name for the region, into the episode folder beside every location that needs the
    /// file. A failed download asks for fresh URIs and tries once more.
    /// </summary>
    public class ResourceDownloadHelper
    {
        private readonly ISignedUriCache _signedUris;
        private readonly IExecutionContext _context;

        public ResourceDownloadHelper(List<ModelDataResourceInfo> resources, ModelDataAccessToken accessToken, IExecutionContext context)
        {
            _signedUris = new SignedUriCache(resources, accessToken);
            _context = context;
        }

        /// <summary>
        /// Records FETCH_SUCCESS or FETCH_FAILURE for each resource, downloading at most the given
        /// number at a time.
        /// </summary>
        public void DownloadBatch(List<ResourceToDownload> resources, ConcurrentDictionary<ModelDataResourceInfo, PacStatusCode> results, int parallelTasks)
        {
            Parallel.ForEach(resources, new ParallelOptions { MaxDegreeOfParallelism = parallelTasks }, resource =>
            {
                results[resource.ResourceInfo] = Download(resource) ? PacStatusCode.FETCH_SUCCESS : PacStatusCode.FETCH_FAILURE;
            });
        }

        private bool Download(ResourceToDownload resource)
        {
            var region = resource.SessionToken.ModelLocation?.Region ?? PacUtils.DefaultRegion;
            var targets = resource.LocationsThatNeedFile
                .Select(l => Path.Combine(Path.GetDirectoryName(l), resource.EpisodeGuid.GUIDValue.GUID.ToString(), Path.GetFileName(l)))
                .ToList();
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                try
                {
                    var storage = ProviderFactory.CreateProvider(PacConfigClient.Instance.GetDataStorageProviderName(region));
                    var uri = _signedUris.GetResourceUri(resource.ResourceInfo, resource.SessionToken);
                    storage.GetFileAsync(new GetDataRequest { Uri = uri }, targets[0]).GetAwaiter().GetResult();
                    foreach (var target in targets.Skip(1))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(targets[0], target, true);
                    }
                    _signedUris.RemoveResource(resource.ResourceInfo);
                    return true;
                }
                catch (Exception e)
                {
                    _context.GetLogger().Warn($"Download of {resource.ResourceInfo} failed (attempt {attempt}).", e);
                    if (attempt == 1)
                    {
                        try
                        {
                            _signedUris.RefreshCache(resource.SessionToken, resource.ResourceInfo);
                        }
                        catch (Exception refresh)
                        {
                            _context.GetLogger().Warn("Refreshing the signed URIs failed.", refresh);
                        }
                    }
                }
            }
            return false;
        }
    }
}
