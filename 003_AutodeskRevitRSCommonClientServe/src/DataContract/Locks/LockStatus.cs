using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Locks
{
    /// <summary>
    /// LockStatus defines the different status we found a
    /// resource to be in.
    /// </summary>
    [DataContract(Name = "LockStatus", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Locks")]
    public enum LockStatus
    {
        /// <summary>
        /// Values 6 and 7 tell a fresh lock apart from an existing one. Existing numbers are part
        /// of the contract and must not be renumbered.
        /// </summary>
        [EnumMember]
        Unknown = 0,        // unknown state
        [EnumMember]
        Locked = 1,         // resource is locked
        [EnumMember]
        Unlocked = 2,       // resource is unlocked
        [EnumMember]
        Busy = 3,           // resource is busy
        [EnumMember]
        Missing = 4,        // resource was not accessible 
        [EnumMember]
        GaveUp = 5,         // we gave up before operation success
        [EnumMember]
        WasLocked = 6,      // resource was freshly locked 
        [EnumMember]
        WasNotLocked = 7    // resource was not freshly locked
    }
}
