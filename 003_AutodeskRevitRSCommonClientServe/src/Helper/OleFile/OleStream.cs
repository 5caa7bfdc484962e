/*
 * Wraps a COM IStream and copies its whole content to or from a file in blocks. Import replaces
 * the stream's content with the file's and lets errors propagate. Export replaces the file's
 * content with the stream's and reports failure as false. The wrapper holds the COM reference and
 * releases it on Dispose, after which Import and Export return false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
   /// <summary>OLE Stream的封装</summary>
   public class OleStream : IDisposable
   {
      /// <summary>
      /// Both copy loops move at most 4096 bytes per call. For example, a 10,000-byte stream moves
      /// as 4096, 4096 and 1808.
      /// </summary>
      private static readonly int BlockSize = 1024 * 4;
      /// <summary>包含的OLE Stream</summary>
      private System.Runtime.InteropServices.ComTypes.IStream mCOMStream;

      public string StreamName
      {
         get { return mStreamName; }
      }
      /// <summary>Stream名称</summary>
      protected string mStreamName = string.Empty;

      /// <summary>构造函数</summary>
      /// <param name="comStream"> COM Stream</param>
      public OleStream(System.Runtime.InteropServices.ComTypes.IStream comStream, string streamName)
      {
         mCOMStream = comStream;
         mStreamName = streamName;
      }

      /// <summary>Imports the stream from a file.</summary>
      /// <param name="filePath">The file path.</param>
      /// <returns>True if succeed, false otherwise.</returns>
      public bool Import(string filePath)
      {
         if (null == mCOMStream)
         {
            return false;
         }
         // SetSize(0) discards the old content, so a file shorter than the previous content leaves
         // none of it behind. Seek with origin 0 measures from the start.
         mCOMStream.SetSize(0);
         mCOMStream.Seek(0, 0, IntPtr.Zero);
         // FileMode.Open throws if the file is missing. Import catches nothing, so I/O and COM
         // errors reach the caller.
         using (FileStream fs = new FileStream(filePath, FileMode.Open))
         {
            long streamLength = fs.Length;
            byte[] byteArray = new byte[BlockSize];
            while (streamLength > 0)
            {
               // The loop counts down from the file's length and also stops at a zero-byte read.
               int nRead = fs.Read(byteArray, 0, BlockSize);
               if (0 == nRead)
                  break;
               // The write position was moved to the start after SetSize.
               mCOMStream.Write(byteArray, nRead, IntPtr.Zero);
               streamLength -= nRead;
            }
         }
         return true;
      }

      /// <summary>从COM Stream中导出内容并保存入文件中</summary>
      /// <param name="filePath">文件路径</param>
      /// <returns> true-导出成功，false-导出失败</returns>
      public unsafe bool Export(string filePath)
      {
         if (null == mCOMStream)
         {
            return false;
         }
         FileStream fileStream = null;
         try
         {
            // Create truncates an existing file, so no trailing bytes of an older content stay.
            fileStream = new System.IO.FileStream(filePath, FileMode.Create);
            System.Runtime.InteropServices.ComTypes.STATSTG statStg;
            // Stat supplies the stream's size in cbSize, which bounds the copy loop below.
            mCOMStream.Stat(out statStg, 0);
            mCOMStream.Seek(0, 0, IntPtr.Zero);
            int cbRead = 0;
            // The address of the local cbRead is passed as the pcbRead pointer, so each Read call
            // stores the number of bytes it delivered there. This is why the method is unsafe.
            IntPtr gch = new IntPtr(&cbRead);
            long Length = statStg.cbSize;
            byte[] StreamBuffer = new byte[BlockSize];
            while (Length > 0)
            {
               mCOMStream.Read(StreamBuffer, BlockSize, gch);
               if (0 == cbRead)
                  break;
               fileStream.Write(StreamBuffer, 0, cbRead);
               Length -= cbRead;
            }
         }
         catch (Exception)
         {
            // Any exception, including a COM failure partway through, gives false, leaving the
            // file with whatever was copied before it.
            return false;
         }
         finally
         {
            if (fileStream != null) fileStream.Close();
         }
         return true;
      }

      /// <summary>提交Stream的改写到文件或者上层的COM Storage</summary>
      public void Commit()
      {
         if (null != mCOMStream)
         {
            try
            {
               // STGC_ONLYIFCURRENT makes the commit fail if the underlying element changed
               // through another opening. That failure is rethrown as OleCOMException.
               mCOMStream.Commit((int)STGC.STGC_ONLYIFCURRENT);
            }
            catch (COMException e)
            {
               throw new OleCOMException(mStreamName, "Failed to commit stream.", e);
            }
            catch (Exception)
            {
               throw;
            }
         }
      }
      /// <summary>IDispose方法中释放Stream</summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>拥有指定的标志指示是否释放非托管对象。如果真，也释放托管对象</summary>
      /// <param name="disposing"> 如果为真，同时释放托管对象</param>
      protected virtual void Dispose(bool disposing)
      {
         if (null != mCOMStream)
         {
            Marshal.ReleaseComObject(mCOMStream);
            mCOMStream = null;
         }
         if (disposing)
         {
            // With the name emptied, OleStorage.FindStream no longer matches this wrapper under
            // its former name.
            mStreamName = string.Empty;
         }
      }
   }
}
