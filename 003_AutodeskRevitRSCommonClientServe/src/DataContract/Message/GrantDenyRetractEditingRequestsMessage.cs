using System;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.IO;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Request message of Grant/Deny/Retract editing requests operation.
    /// </summary>
    [MessageContract(WrapperName = "GrantDenyRetractEditingRequestsRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class GrantDenyRetractEditingRequestsRequestMessage : ModelSessionTokenRequestMessage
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
        /// The data for permissions requests that should be changed according
        /// to the user.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public EditingRequestsData RequestsData { get; set; }
    }

    /// <summary>
    /// Response message of Grant/Deny/Retract editing requests operation.
    /// </summary>
    [MessageContract(WrapperName = "GrantDenyRetractEditingRequestsResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class GrantDenyRetractEditingRequestsResponseMessage : IDisposable
    {
        /// <summary>
        /// Holding the OLE stream having all update permission data which
        /// is send from the service.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public Stream PermissionsRequestsUpdateData { get; set; }

        /// <summary>
        /// Disposes message
        /// </summary>
        public void Dispose()
        {
            // The stream is optional. A response may come back without permission data, so a null
            // stream is skipped rather than closed.
            if (PermissionsRequestsUpdateData != null)
            {
                // Closing the stream releases the body that WCF handed over. The caller owns the
                // message and must dispose it once the data has been read.
                PermissionsRequestsUpdateData.Close();
            }
        }
    }
}
