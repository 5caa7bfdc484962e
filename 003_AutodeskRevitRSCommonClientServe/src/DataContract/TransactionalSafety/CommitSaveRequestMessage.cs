/*
 * Defines a WCF message contract that extends SaveRequestMessage with four SOAP headers: the model
 * data access token, a comment, a folder id and a model name. Because each of these values travels
 * as a header, this class adds nothing to the message body.
 */
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.TransactionalSafety
{
   [MessageContract]
   public class CommitSaveRequestMessage : SaveRequestMessage
   {
      [MessageHeader(Name = "DataAccessToken", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
      public ModelDataAccessToken DataAccessToken { get; set; }

      [MessageHeader(Name = "Comment", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
      public string Comment { get; set; }

      [MessageHeader(Name = "FolderId", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
      public string FolderId { get; set; }

      [MessageHeader(Name = "ModelName", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
      public string ModelName { get; set; }
   }
}
