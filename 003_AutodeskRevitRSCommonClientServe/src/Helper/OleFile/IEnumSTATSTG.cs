/*
 * COM enumerator over STATSTG records that IStorage.EnumElements returns, declared in vtable
 * order.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    [ComImport]
    [Guid("0000000d-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumSTATSTG
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT rather than throwing; pceltFetched counts the
        /// entries actually written into rgelt.
        /// </summary>
        [PreserveSig()]
        uint Next (uint celt, [Out] [MarshalAs (UnmanagedType.LPArray)] System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt, out uint pceltFetched);
        
        void Skip(uint celt);

        void Reset();

        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSTATSTG Clone();
    }
}
