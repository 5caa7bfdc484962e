using System.Runtime.Serialization;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Data contract that describes a PermissionSourceCorruptionFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class PermissionSourceCorruptionFault
    {}

    /// <summary>
    /// Fault representing a failure to keep ownership of a PermissionSource.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class PermissionsKeepOwnershipFailedFault
    {}

    /// <summary>
    /// Data contract that describes a ModelFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelFault
    {}

    /// <summary>
    /// Data contract that describes a ModelAlreadyExistsFault fault.
    /// </summary>
    [DataContract(Name = "ModelAreadyExistsFault", Namespace = ModelConst.mDataContractNamespace)]
    public class ModelAlreadyExistsFault
    {}

    /// <summary>
    /// Data contract that describes a ModelCorruptedFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelCorruptedFault
    { }

    /// <summary>
    /// Data contract that describes a ModelMissingFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelMissingFault
    { }

    /// <summary>
    /// Data contract that describes a ModelIncompatibleRollbackFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelIncompatibleRollbackFault
    { }

    /// <summary>
    /// Data contract that describes a ModelIncompatibleRelinquishFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelIncompatibleRelinquishFault
    { }

    /// <summary>
    /// Data contract that describes a ModelIncompatibleSTCWithoutSaveFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelIncompatibleSTCWithoutSaveFault
    { }

    /// <summary>
    /// Data contract that describes a ModelHasNewVersionFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelHasNewVersionFault
    {}

    /// <summary>
    /// Data contract that describes an OperationNotSupportedFault fault.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class OperationNotSupportedFault
    {}

    /// <summary>
    /// Fault contract that carries no data; the fault type itself is the whole message.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class NoSingleUserModelSessionFault
    {}

    /// <summary>
    /// Fault raised for a model name that breaks the naming rules; the Errors text holds the
    /// reasons.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelNameBreaksConventionFault
    {
        private string mErrors;

        [DataMember]
        public string Errors
        {
            get { return mErrors; }
            set { mErrors = value; }
        }
    }
}
