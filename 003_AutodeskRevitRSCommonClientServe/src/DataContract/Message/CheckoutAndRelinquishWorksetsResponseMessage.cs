/*
 * Response whose body is a single stream of permission and workset update data. The message owns
 * that stream, so callers should dispose the message once they have read it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "CheckoutAndRelinquishWorksetsResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CheckoutAndRelinquishWorksetsResponseMessage : IDisposable
   {
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
      public Stream PermissionsWorksetsUpdateData { get; set; }

      public void Dispose()
      {
         // The null check lets Dispose run safely on a response whose stream was never set.
         if (PermissionsWorksetsUpdateData != null)
        	    PermissionsWorksetsUpdateData.Close();
      }
   }
}
