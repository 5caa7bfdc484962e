using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// The signed URIs of a read's resources, asked of the model service with GetDataURIsList for
    /// every resource still wanted, a batch a call, and asked again when one is missing or
    /// refreshed. URIs are keyed by the resource's text form.
    /// </summary>
    public class SignedUriCache : ISignedUriCache
    {
        // Keeps each call well within the buffered binding's message size.
        private const int BatchSize = 1000;

        private readonly List<ModelDataResourceInfo> _resources;
        private readonly ModelDataAccessToken _accessToken;
        private readonly Dictionary<string, Uri> _uris = new Dictionary<string, Uri>();

        public SignedUriCache(IEnumerable<ModelDataResourceInfo> resources, ModelDataAccessToken accessToken)
        {
            _resources = resources.ToList();
            _accessToken = accessToken;
        }

        public Uri GetResourceUri(ModelDataResourceInfo resource, ServiceModelSessionToken sessionToken)
        {
            lock (_uris)
            {
                if (!_uris.TryGetValue(resource.ToString(), out var uri))
                {
                    RefreshCache(sessionToken, resource);
                    uri = _uris[resource.ToString()];
                }
                return uri;
            }
        }

        public void RemoveResource(ModelDataResourceInfo resource)
        {
            lock (_uris)
            {
                _resources.Remove(resource);
                _uris.Remove(resource.ToString());
            }
        }

        public void RefreshCache(ServiceModelSessionToken sessionToken, ModelDataResourceInfo resourceToForceUpdate = null)
        {
            lock (_uris)
            {
                var wanted = _resources.ToList();
                if (resourceToForceUpdate != null && !wanted.Contains(resourceToForceUpdate))
                {
                    wanted.Add(resourceToForceUpdate);
                }
                _uris.Clear();
                using (var proxy = PacUtils.BuildBufferedClientProxy(sessionToken.ModelLocation?.Region ?? PacUtils.DefaultRegion))
                {
                    for (var start = 0; start < wanted.Count; start += BatchSize)
                    {
                        var uris = proxy.Proxy.GetDataURIsListAsync(sessionToken, _accessToken, wanted.Skip(start).Take(BatchSize)).GetAwaiter().GetResult();
                        foreach (var pair in uris)
                        {
                            _uris[pair.Key] = pair.Value;
                        }
                    }
                }
            }
        }
    }
}
