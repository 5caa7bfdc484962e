/*
 * Empty fault detail for denied model access; its contract name and namespace alone identify the
 * condition.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   [DataContract(Name = "ModelAccessDeniedFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class ModelAccessDeniedFault
   {
      public ModelAccessDeniedFault()
      {
      }
   }
}
