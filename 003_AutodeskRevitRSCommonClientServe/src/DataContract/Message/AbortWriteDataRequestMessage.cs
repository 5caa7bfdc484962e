/*
 * Wrapped WCF message contract that asks the server to abort a data write. It adds the model data
 * access token as a SOAP header to the session-token request it extends.
 */
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "AbortWriteDataRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class AbortWriteDataRequestMessage : SessionToken.ModelSessionTokenRequestMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelAccess.ModelDataAccessToken DataAccessToken { get; set; }
   }
}
