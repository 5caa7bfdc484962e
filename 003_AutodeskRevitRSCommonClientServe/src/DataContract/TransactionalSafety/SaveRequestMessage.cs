using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.TransactionalSafety
{
    /// <summary>
    /// Contains data needed to determine how to save a local Central.
    /// </summary>
    [MessageContract()]
    public class SaveRequestMessage : ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// The target version for incrementalization.
        /// </summary>
        [MessageHeader(Name = "Version",
                       Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public VersionNumber TargetVersion { get; set; }

        /// <summary>
        /// For CreateNewCentral, the service does multiple passes.  This lets the service know if the call is for the first pass.
        /// </summary>
        [MessageHeader(Name = "FirstPassForCreateNewCentral",
                       Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public bool FirstPassForCreateNewCentral { get; set; }

        /// <summary>
        /// The latest episode GUID from the local (this is different than the episode GUID from the central on BC).
        /// </summary>
        [MessageHeader(Name = "LatestEpisodeGuid",
                       Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public EpisodeGuid LatestEpisodeGuid { get; set; }

        /// <summary>
        /// A GUID representing the model, which is stored in the local model and is guaranteed to be the same for all copies of that model.
        /// </summary>
        [MessageHeader(Name = "ClientModelGuid",
                        Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public GUIDValue ClientModelGuid { get; set; }
    }
}
