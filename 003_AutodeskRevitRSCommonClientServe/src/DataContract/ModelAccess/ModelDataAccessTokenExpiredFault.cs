/*
 * Empty fault detail for an expired model data access token; its contract name and namespace alone
 * identify it.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   [DataContract(Name = "ModelDataAccessTokenExpiredFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class ModelDataAccessTokenExpiredFault
   {
      public ModelDataAccessTokenExpiredFault()
      {
      }
   }
}
