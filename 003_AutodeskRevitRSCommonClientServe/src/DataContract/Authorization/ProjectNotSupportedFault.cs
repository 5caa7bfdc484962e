/*
 * Empty data contract: it serializes with only its contract name and namespace, carrying no
 * fields.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization
{
    [DataContract(Name = "ProjectNotSupportedFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ProjectNotSupportedFault
    {
    }
}
