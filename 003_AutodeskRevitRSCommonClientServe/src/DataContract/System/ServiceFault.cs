using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.System
{
    /// <summary>
    /// A ServiceFault is a DataContract-based exception that a WCF Service throws when it wants to pass pertinent exception information
    /// to its client without having to worry about specific issues of WCF and DataContracts.  Thus
    /// the implementation/handling of this is mostly driven by the client and service.
    /// </summary>
    [DataContract(Name = "ServiceFault", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ServiceFault
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ServiceFault()
        {
        }
    }
}
