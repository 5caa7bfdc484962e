using System;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    /// <summary>
    /// A session token request message to be used for model-specific server operations.
    /// </summary>
    [MessageContract()]
    public class ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// Indicates the model session token.
        /// </summary>
        [MessageHeader(Name = "ModelSessionToken",
                       Namespace = "http://Autodesk.Revit.RevitServer.DataContract.SessionToken")]
        public ServiceModelSessionToken SessionToken { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ModelSessionTokenRequestMessage()
        {
            // The token is set by the caller before sending; ToString below copes with it still
            // being null.
            this.SessionToken = null;
        }

        /// <summary>
        /// Puts the session token into a string form.
        /// </summary>
        public override string ToString()
        {
            // A missing token prints as an empty value instead of throwing.
            return String.Format("ModelSessionTokenRequestMessage(SessionToken={0})", (this.SessionToken == null) ? String.Empty : this.SessionToken.ToString());
        }
    }
}
