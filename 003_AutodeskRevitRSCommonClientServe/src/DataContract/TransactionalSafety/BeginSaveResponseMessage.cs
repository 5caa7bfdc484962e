/*
 * Defines a WCF message contract whose only content is a model data access token, sent as a SOAP
 * header rather than in the message body.
 */
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.TransactionalSafety
{
   [MessageContract]
   public class BeginSaveResponseMessage
   {
      [MessageHeader(Name = "DataAccessToken", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.TransactionalSafety")]
      public ModelDataAccessToken DataAccessToken { get; set; }
   }
}
