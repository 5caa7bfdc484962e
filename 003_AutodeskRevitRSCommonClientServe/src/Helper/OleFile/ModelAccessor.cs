using Autodesk.Dorvanex.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    #region Various constants and enums

    /// <summary>
    /// Accessor mode expressed as enum. STGM mode constants are copy-pasted
    /// as defined in the Platform SDK file, objidl.h.
    /// 
    /// Copied from ModelAccess::Mode.
    /// </summary>
    public enum ModelType
    {
        /// <summary>
        /// Read is 0, so it is the mode when no access bit is set. It cannot be tested with a
        /// bitwise AND.
        /// </summary>
        Read = (int)StorageMode.Read,
        Write = (int)StorageMode.Write,
        ReadWrite = (int)StorageMode.ReadWrite,
        ShareDenyNone = (int)StorageMode.ShareDenyNone,
        ShareDenyRead = (int)StorageMode.ShareDenyRead,
        ShareDenyWrite = (int)StorageMode.ShareDenyWrite,
        ShareExclusive = (int)StorageMode.ShareExclusive,
        Priority = (int)StorageMode.Priority,
        Create = (int)StorageMode.Create,
    }

    /// <summary>
    /// Error codes used across our code from winerror.h of
    /// the Platform SDK.  These codes are passed through
    /// ComExceptions when necessary to appropriate ModelAccess::Error.
    /// </summary>
    public enum ComErrorCodes : uint
    {
        /// <summary>
        /// These are HRESULT values read from COMException.ErrorCode, cast to uint. The high bit
        /// means failure.
        /// </summary>
        STG_E_ACCESSDENIED = 0x80030005,
        STG_E_FILEALREADYEXISTS = 0x80030050,
        STG_E_INSUFFICIENTMEMORY = 0x80030008,
        STG_E_INVALIDFLAG = 0x800300FF,
        STG_E_INVALIDNAME = 0x800300FC,
        STG_E_INVALIDPOINTER = 0x80030009,
        STG_E_LOCKVIOLATION = 0x80030021,
        STG_E_SHAREVIOLATION = 0x80030020,
        STG_E_TOOMANYOPENFILES = 0x80030004,
        STG_E_INVALIDFUNCTION = 0x80030001,
        STG_E_INVALIDPARAMETER = 0x80030057,
        STG_E_REVERTED = 0x80030102,
        STG_E_FILENOTFOUND = 0x80030002
    }

    #endregion
}
