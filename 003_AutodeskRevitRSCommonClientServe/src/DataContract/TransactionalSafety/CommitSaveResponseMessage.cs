using System.Runtime.Serialization;
using System.ServiceModel;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.TransactionalSafety
{
    /// <summary>
    ///Contains data needed to commit data from a local Central.
    /// </summary>
    [MessageContract()]
    public class CommitSaveResponseMessage
    {
        /// <summary>
        /// Specifies the model identity.
        /// </summary>
        [MessageHeader(Name = "ModelIdentity",
                      Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public ModelIdentity ModelIdentity { get; set; }

        /// <summary>
        /// This list contains where the resource files were originally uploaded (as Path) and
        /// where they can be found in the Revit Server's directory (as ResourcePathName).
        /// </summary>
        [MessageBodyMember(Name = "ResourcePathInfoList",
                           Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety",
                           Order = 0)]
        public IDictionary<string, ModelDataResourceInfo> ResourcePathInfoList { get; set; }

        /// <summary>
        /// The creation date of the committed episode from the client.
        /// </summary>
        [MessageHeader(Name = "CreationDate",
                        Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
        public EpisodeGuid CreationDate { get; set; }
    }
}
