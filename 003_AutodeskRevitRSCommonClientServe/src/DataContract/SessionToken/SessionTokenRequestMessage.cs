using System;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    /// <summary>
    /// A session token request message to be used for service that do non-model-specific operations.
    /// </summary>
    [MessageContract()]
    public class SessionTokenRequestMessage
    {
        /// <summary>
        /// Indicates the session token.
        /// </summary>
        [MessageHeader(Name = "SessionToken",
                       Namespace = "http://Autodesk.Revit.RevitServer.DataContract.SessionToken")]
        public ServiceSessionToken SessionToken { get; set; }

        /// <summary>
        /// Puts the session token into a string form.
        /// </summary>
        public override string ToString()
        {
            // A missing token prints as an empty value instead of throwing.
            return String.Format("SessionTokenRequestMessage(SessionToken={0})", (this.SessionToken == null) ? String.Empty : this.SessionToken.ToString());
        }
    }
}
