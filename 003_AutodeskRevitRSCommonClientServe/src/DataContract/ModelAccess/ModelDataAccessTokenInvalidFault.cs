/*
 * Empty fault detail for an invalid model data access token; its contract name and namespace alone
 * identify it.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   [DataContract(Name = "ModelDataAccessTokenInvalidFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class ModelDataAccessTokenInvalidFault
   {
      public ModelDataAccessTokenInvalidFault()
      {
      }
   }
}
