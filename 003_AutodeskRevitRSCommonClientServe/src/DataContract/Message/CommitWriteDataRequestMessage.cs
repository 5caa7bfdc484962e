/*
 * Commit request with the same headers as CommitWriteDataRequest but with no resource list in the
 * body. The comment, folder id, model name and cloud-worksharing flag follow as Order 0 to 3. Its
 * wrapper element name differs from its class name, and the wrapper name is what appears on the
 * wire.
 */
using System.ServiceModel;

using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "BeginWriteDataRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CommitWriteDataRequestMessage : ModelSessionTokenRequestMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelAccess.ModelDataAccessToken DataAccessToken { get; set; }

      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelVersion LocalNewModelVersion { get; set; }

      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
      public string Comment { get; set; }

      /// <summary>
      /// FolderId is Order 1 here but Order 2 in CommitWriteDataRequest, because this body has no
      /// resource list.
      /// </summary>
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 1)]
      public string FolderId { get; set; }

      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 2)]
      public string ModelName { get; set; }

      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 3)]
      public bool EnableCloudWorksharing { get; set; }
   }
}
