using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using System;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// Caches signed resource URIs and fetches new ones through the session token when an entry is
    /// missing or expired.
    /// </summary>
    public interface ISignedUriCache
    {
        /// <summary>
        /// Check if uri is stored in cache, if it is not, or it has expired get new uri from service
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="sessionToken"></param>
        /// <returns>signed uri to grab resource from oxygen</returns>
        Uri GetResourceUri(ModelDataResourceInfo resource, ServiceModelSessionToken sessionToken);

        /// <summary>
        /// Remove resource from dictionary
        /// </summary>
        /// <param name="resource"></param>
        void RemoveResource(ModelDataResourceInfo resource);

        /// <summary>
        /// Refresh all the signed URIs in the resources dictionary
        /// </summary>
        /// <param name="sessionToken"></param>
        /// <param name="resourceToForceUpdate">A resource to force a service call for</param>
        void RefreshCache(ServiceModelSessionToken sessionToken, ModelDataResourceInfo resourceToForceUpdate = null);
    }
}
