/*
 * Wrapped WCF request that checks out and relinquishes worksets in one call. The local model
 * version and the base permissions transaction id travel as SOAP headers, and the workset data is
 * the only body member.
 */
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "CheckoutAndRelinquishWorksetsRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CheckoutAndRelinquishWorksetsRequestMessage : ModelSessionTokenRequestMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelVersion LocalModelVersion { get; set; }

      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public PermissionsTransactionId BasePermTransactionId { get; set; }

      /// <summary>
      /// Order 0 fixes this member's place in the body, and as the sole body member it forms the
      /// whole body.
      /// </summary>
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
      public CheckoutAndRelinquishWorksetsData WorksetsData { get; set; }
   }
}
