using System;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    /// <summary>
    /// Mode flags to define const variables in COM interface for StorageOleFile.
    /// These mapped to STGM in "objbase.h" or "objidl.h".
    /// </summary>
    [Flags]
    public enum StorageMode
    {
        /// <summary>
        /// Access, sharing and creation bits are ORed together. For example, ReadWrite |
        /// ShareExclusive | Create is 0x1012.
        /// </summary>
        Read = 0x00000000,
        Write = 0x00000001,
        ReadWrite = 0x00000002,
        /// <summary>
        /// The sharing values are a field, not separate bits: 0x30 contains the bits of 0x10 and
        /// 0x20. Test them by equality, not with a bitwise AND.
        /// </summary>
        ShareDenyNone = 0x00000040,
        ShareDenyRead = 0x00000030,
        ShareDenyWrite = 0x00000020,
        ShareExclusive = 0x00000010,
        Priority = 0x00040000,
        Create = 0x00001000,
    }
}
