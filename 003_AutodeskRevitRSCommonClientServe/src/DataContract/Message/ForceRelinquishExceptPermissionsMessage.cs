using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;


namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Request message of force relinquish permissions request.
    /// </summary>
    [MessageContract(WrapperName = "ForceRelinquishExceptPermissionsRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class ForceRelinquishExceptPermissionsRequestMessage : ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// The user list whose permissions should be spared.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public IEnumerable<string> UsersNotToForceRelinquish { get; set; }
    }

    /// <summary>
    /// Response message of force relinquish permissions request.
    /// </summary>
    [MessageContract(WrapperName = "ForceRelinquishExceptPermissionsResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class ForceRelinquishExceptPermissionsResponseMessage : IDisposable
    {        
        /// <summary>
        /// Whether or not the request succeeded.
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public bool DidSucceed { get; set; }

        /// <summary>
        /// Disposing releases nothing here, because the message holds no stream. It still
        /// implements IDisposable so callers can wrap every response in a using block the same way.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is the override point for derived messages. The base version has nothing to
        /// release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
