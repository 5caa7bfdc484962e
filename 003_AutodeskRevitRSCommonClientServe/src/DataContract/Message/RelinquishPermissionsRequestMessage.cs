using System.ServiceModel;
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Request of relinquish permissions request message.
    /// </summary>
    [MessageContract(WrapperName = "RelinquishPermissionsRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class RelinquishPermissionsRequestMessage : ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// The last update we had (we will get ones that took place
        /// after it).
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public ModelVersion LocalModelVersion { get; set; }

        /// <summary>
        /// The transaction ID we had (we will get ones that took place
        /// after it).
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public PermissionsTransactionId BasePermTransactionId { get; set; }

        /// <summary>
        /// The relinquish operation data.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public RelinquishPermissionsOperationData RelinquishPermissionsData { get; set; }
    }
}
