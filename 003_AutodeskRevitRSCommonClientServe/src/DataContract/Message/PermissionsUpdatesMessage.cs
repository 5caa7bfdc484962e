using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.IO;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Response message which contains Permissions updates.
    /// </summary>
    [MessageContract(WrapperName = "PermissionsUpdatesResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class PermissionsUpdatesResponseMessage : IDisposable
    {
        /// <summary>
        /// Holding the OLE stream having update permission data.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public Stream PermissionsUpdatesData { get; set; }

        /// <summary>
        /// Disposes message
        /// </summary>
        public void Dispose()
        {
            // This is the standard dispose pattern. SuppressFinalize is called because there is no
            // finalizer work left after an explicit dispose.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The stream is a managed object, so it is only touched on the explicit dispose path.
            if (disposing)
            {
                // A response may carry no update data. A null stream is left alone.
                if (PermissionsUpdatesData != null)
                {
                    PermissionsUpdatesData.Close();
                }
            }
        }
    }


    /// <summary>
    /// Request of all Updates request message.
    /// </summary>
    [MessageContract(WrapperName = "ReadAllPermissionsUpdatesRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class ReadAllPermissionsUpdatesRequestMessage : ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// The Latest transaction ID client have.
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public PermissionsTransactionId LocalTransId { get; set; }

        /// <summary>
        /// The Latest update client have.
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public ModelVersion LocalModelVersion { get; set; }

        /// <summary>
        /// Set to true if the read operation should not wait due to Central Model Contention.
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public bool NoWaitOnContention { get; set; }
    }

    /// <summary>
    /// Response message of all Updates request message.
    /// </summary>
    [MessageContract(WrapperName = "ReadAllPermissionsUpdatesResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class ReadAllPermissionsUpdatesResponseMessage : PermissionsUpdatesResponseMessage
    {
        /// <summary>
        /// The Latest transaction ID for Service side Model
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public PermissionsTransactionId LatestTransId { get; set; }
    }
}
