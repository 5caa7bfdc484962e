/*
 * Check-out response that extends the permissions-updates response with one SOAP header,
 * Checkedout, which carries a boolean result for the requested check-out.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "CheckoutElementsResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CheckoutElementsResponseMessage : PermissionsUpdatesResponseMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public Boolean Checkedout { get; set; }
   }
}
