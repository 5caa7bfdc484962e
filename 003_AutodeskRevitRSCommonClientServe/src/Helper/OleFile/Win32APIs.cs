/*
 * Declares P/Invoke entry points in ole32.dll for creating and opening structured-storage files,
 * together with the options structure they take. The using aliases at the top only rename standard
 * types after the native parameter names, so grfMode and stgfmt are plain Int32 values and
 * grfAttrs a UInt32. Both functions return the native HRESULT as an unsigned value and hand back
 * the opened object as an IUnknown.
 */
using System;
using System.Runtime.InteropServices;

// some type aliases.
using pwcsName = System.String;
using grfMode = System.Int32;
using stgfmt = System.Int32;
using grfAttrs = System.UInt32;
using reserved2 = System.IntPtr;
using riid = System.Guid;
using ppObjectOpen = System.Object;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
   /// <summary>
   /// OLE APIs in Windows.
   /// </summary>
   public class Win32APIs
   {
      /// <summary>
      /// The fields follow the native structure in order, since it is passed by reference. The
      /// template file name is marshaled as a wide-character string.
      /// </summary>
      public struct STGOPTIONS
      {
         public UInt16 usVersion;
         public UInt16 reserved;
         public UInt32 ulSectorSize;
         [MarshalAs(UnmanagedType.LPWStr)]
         public string pwcsTemplateFile;
      }

      /// <summary>
      /// riid names the interface requested for the new storage. A return of zero is S_OK, and any
      /// other value is a failure or warning HRESULT.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern uint StgCreateStorageEx
      (
          [In, MarshalAs(UnmanagedType.LPWStr)] pwcsName pwcsName,
          grfMode grfMode,
          stgfmt stgfmt,
          grfAttrs grfAttrs,
          [In] ref STGOPTIONS pStgOptions,
          [In] reserved2 reserved2,
          [In] ref riid riid,
          [MarshalAs(UnmanagedType.IUnknown)] out ppObjectOpen ppObjectOpen
      );

      /// <summary>
      /// This has the same shape as StgCreateStorageEx but opens an existing file. The object
      /// arrives in ppObjectOpen only when the HRESULT reports success.
      /// </summary>
      [DllImport("ole32.dll")]
      public static extern uint StgOpenStorageEx
      (
          [In, MarshalAs(UnmanagedType.LPWStr)] pwcsName pwcsName,
          grfMode grfMode,
          stgfmt stgfmt,
          grfAttrs grfAttrs,
          [In] ref STGOPTIONS pStgOptions,
          [In] reserved2 reserved2,
          [In] ref riid riid,
          [MarshalAs(UnmanagedType.IUnknown)] out ppObjectOpen ppObjectOpen
      );
   }
}
