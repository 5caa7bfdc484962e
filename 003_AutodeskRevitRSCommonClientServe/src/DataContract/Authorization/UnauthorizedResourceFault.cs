/*
 * Empty data contract: nothing is serialized but its contract name and namespace, no fields.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization
{
    [DataContract(Name = "UnauthorizedResourceFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class UnauthorizedResourceFault
    {
    }
}
