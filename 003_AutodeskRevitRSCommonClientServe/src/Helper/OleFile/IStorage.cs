/*
 * Declares the COM structured-storage interface for managed callers, one method per vtable slot in
 * declared order, so reordering or inserting methods would make calls reach the wrong native slot.
 * Failing HRESULTs surface as COMException because no method preserves its signature, and
 * EnumElements hands back the IEnumSTATSTG enumerator for walking child elements.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    /// <summary>
    /// Typed IStorage for schema applicator.
    /// </summary>
    [ComImport]
    [Guid("0000000b-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        /// <summary>
        /// grfMode combines StorageMode flags, e.g. ReadWrite|ShareExclusive|Create gives
        /// 0x2|0x10|0x1000 = 0x1012; the reserved values are passed as zero.
        /// </summary>
        void CreateStream(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName,
            UInt32 grfMode,
            UInt32 reserved1,
            UInt32 reserved2,
            [Out][MarshalAs(UnmanagedType.Interface)]
            out IStream ppstm);

        /// <summary>
        /// Opens an existing child stream; reserved1 is a pointer-sized slot, so callers pass
        /// IntPtr.Zero.
        /// </summary>
        void OpenStream(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName,
            IntPtr reserved1,
            UInt32 grfMode,
            UInt32 reserved2,
            [Out][MarshalAs(UnmanagedType.Interface)]
            out IStream ppstm);

        void CreateStorage(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName,
            UInt32 grfMode,
            UInt32 reserved1,
            UInt32 reserved2,
            [Out][MarshalAs(UnmanagedType.Interface)]
            out IStorage ppstg);

        void OpenStorage(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName,
            [MarshalAs(UnmanagedType.Interface)] IStorage pstgPriority,
            UInt32 grfMode,
            IntPtr snbExclude,
            UInt32 reserved,
            [Out][MarshalAs(UnmanagedType.Interface)]
            out IStorage ppstg);

        void CopyTo(
            UInt32 ciidExclude,
            IntPtr rgiidExclude,
            IntPtr snbExclude,
            [MarshalAs(UnmanagedType.Interface)] IStorage pstgDest
            );

        void MoveElementTo(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName,
            [MarshalAs(UnmanagedType.Interface)] IStorage pstgDest,
            [MarshalAs(UnmanagedType.BStr)] String pwcsNewName,
            UInt32 grfFlags
            );

        /// <summary>
        /// grfCommitFlags takes STGC values, such as STGC_DEFAULT (0).
        /// </summary>
        void Commit(
            UInt32 grfCommitFlags
            );

        void Revert();

        /// <summary>
        /// Returns the enumerator whose Next fills STATSTG records for this storage's direct
        /// children.
        /// </summary>
        void EnumElements(
            UInt32 reserved1,
            IntPtr reserved2,
            UInt32 reserved3,
            [Out][MarshalAs(UnmanagedType.Interface)]
            out IEnumSTATSTG ppEnum);

        /// <summary>
        /// Removes the named child stream or storage from this storage.
        /// </summary>
        void DestroyElement(
            [MarshalAs(UnmanagedType.BStr)] String pwcsName
            );

        void RenameElement(
            [MarshalAs(UnmanagedType.BStr)] String pwcsOldName,
            [MarshalAs(UnmanagedType.BStr)] String pwcsNewName
            );        
    }
}
