using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// What a relinquish permissions request asks the service to release.
    /// </summary>
    [DataContract(Name = "RelinquishPermissionsOperationData", Namespace = ModelConst.mDataContractNamespace)]
    public class RelinquishPermissionsOperationData
    {
    }
}
