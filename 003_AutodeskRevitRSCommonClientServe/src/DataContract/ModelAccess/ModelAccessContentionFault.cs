/*
 * Empty fault detail for model access contention; its contract name and namespace alone identify
 * the condition.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   [DataContract(Name = "ModelAccessContentionFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class ModelAccessContentionFault
   {
      public ModelAccessContentionFault()
      {
      }
   }
}
