/*
 * Request to commit a data write. The access token and the new local model version go as SOAP
 * headers. The comment, resource list, folder id, model name and cloud-worksharing flag form the
 * body, in the sequence their Order values give.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
   [MessageContract(WrapperName = "CommitWriteDataRequest", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
   public class CommitWriteDataRequest : ModelSessionTokenRequestMessage
   {
      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelAccess.ModelDataAccessToken DataAccessToken { get; set; }

      [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
      public ModelVersion LocalNewModelVersion { get; set; }
      
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
      public string Comment { get; set; }

      /// <summary>
      /// The Order values 0 to 4 set the element sequence in the body, so renumbering them changes
      /// the wire layout that sender and receiver must agree on.
      /// </summary>
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 1)]
      public IList<ModelDataResource> Resources { get; set; }

      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 2)]
      public string FolderId { get; set; }
      
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 3)]
      public string ModelName { get; set; }

      /// <summary>
      /// A plain bool body member is always serialized and defaults to false when it is not set.
      /// </summary>
      [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 4)]
      public bool EnableCloudWorksharing { get; set; }
   }
}
