using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Locks
{
    /// <summary>
    /// The options acceptable for locking a model
    /// (workset table only)
    /// </summary>
    [FlagsAttribute]
    public enum ModelLockOption : int
    {
        /// <summary>
        /// This is a flags enum, so values combine. For example, LockRead |
        /// LockNonExclusiveReadOrWrite is 0x81.
        /// </summary>
        LockNone = 0x00,       // Used by certain wrappers
        LockRead = 0x01,       // an attempt to lock for reading
        LockWrite = 0x02,       // an attempt to lock for write	
        LockNonExclusiveReadOrWrite = 0x080,  // a non exclusive attempt to lock for write	
    }
}
