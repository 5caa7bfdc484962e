/*
 * Empty data contract with no members, so its contract name and namespace alone identify it.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization
{
    [DataContract(Name = "UnauthenticatedUserFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class UnauthenticatedUserFault
    {
    }
}
