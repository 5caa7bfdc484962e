using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// A resource of one version, the cache paths that need it, and the session to ask for it with.
    /// </summary>
    public class ResourceToDownload
    {
        public EpisodeGuid EpisodeGuid { get; set; }

        public List<string> LocationsThatNeedFile { get; set; }

        public ModelDataResourceInfo ResourceInfo { get; set; }

        public ServiceModelSessionToken SessionToken { get; set; }
    }
}
