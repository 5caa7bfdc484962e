/*
 * Request to check out model elements. The element list arrives as a raw stream in the body, while
 * the base permissions transaction id, the two flags and the local model version ride as SOAP
 * headers. WCF allows a Stream body member only when it is the sole body part, so every other
 * value here has to stay a header.
 */
using System.ServiceModel;
using System.IO;
using System.Runtime.Serialization;

using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "CheckoutElementsRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CheckoutElementsRequestMessage : ModelSessionTokenRequestMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public PermissionsTransactionId BasePermTransactionId { get; set; }

      /// <summary>
      /// Adding another body member next to this stream would break streamed messaging.
      /// </summary>
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
      public Stream ToCheckoutElementsData { get; set; }

      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public bool PreCheckout { get; set; }
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public bool PlaceRequest { get; set; }

      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelVersion LocalModelVersion { get; set; }
   }
}
