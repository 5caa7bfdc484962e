/*
 * Wraps a COM IStorage and caches the wrappers of the child storages and streams it creates or
 * opens, looked up by name. A second open of a cached name returns the first wrapper without
 * asking COM again. COM failures are rethrown as OleCOMException carrying the element name. The
 * storage owns its cached children: disposing it, or assigning COMStorage, disposes them and
 * releases the COM object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;

using Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
   public class OleStorage : IDisposable
   {
      /// <summary> 包含的COM Storage</summary>
      private IStorage mCOMStorage;
      /// <summary>获取或设置COM的底层Storage对象</summary>
      protected IStorage COMStorage
      {
         get { return mCOMStorage; }
         set
         {
            // Assigning disposes every cached child and releases the current COM storage first, so
            // wrappers handed out earlier lose their COM objects.
            Dispose(true);
            mCOMStorage = value;
         }
      }
      /// <summary>Storage名称</summary>
      protected string mStorageName = string.Empty;
      /// <summary>包含的子Storage</summary>
      private List<OleStorage> mSubStorages = new List<OleStorage>();
      /// <summary>包含的 Stream</summary>
      private List<OleStream> mStreams = new List<OleStream>();

      /// <summary>
      /// mCOMStorage stays null here. Until it is set, CreateSubStorage returns null, Commit does
      /// nothing and RemoveStream returns false.
      /// </summary>
      public OleStorage()
      {

      }

      /// <summary>构造函数</summary>
      /// <param name="storage"> COM Storage</param>
      protected OleStorage(IStorage storage, string name)
      {
         // The name given here is what FindSubStorage compares against.
         mStorageName = name;
         mCOMStorage = storage;
      }
      /// <summary>创建一个子Storage</summary>
      /// <param name="subStorageName"> 子Storage的名称</param>
      /// <returns>子Storage的包装类</returns>
      public OleStorage CreateSubStorage(string subStorageName)
      {
         // Create replaces an existing element of that name. ShareExclusive is the sharing mode
         // child elements of a compound file are opened with.
         StorageMode grfMode = StorageMode.Write | StorageMode.ShareExclusive | StorageMode.Create;
         return CreateSubStorage(subStorageName, grfMode);
      }
      /// <summary>创建一个子Storage</summary>
      /// <param name="subStorageName"> 子Storage的名称</param>
      /// <param name="grfMode"> 创建的Sotrage模式</param>
      /// <returns>子Storage的包装类</returns>
      public OleStorage CreateSubStorage(string subStorageName, StorageMode grfMode)
      {
         // With no COM storage held, this returns null rather than throwing.
         if (null == mCOMStorage)
         {
            return null;
         }
         IStorage storage = null;
         try
         {
            mCOMStorage.CreateStorage(subStorageName, (uint)grfMode, 0, 0, out storage);
         }
         catch (COMException e)
         {
            throw new OleCOMException(subStorageName, "Failed to create sub storage.", e);
         }
         catch (Exception)
         {
            throw;
         }
         OleStorage subStorage = new OleStorage(storage, subStorageName);
         // An earlier wrapper of the same name is not removed, so FindSubStorage keeps returning
         // whichever was added first.
         mSubStorages.Add(subStorage);
         return subStorage;
      }

      /// <summary>
      /// OpenSubStorage.
      /// </summary>
      public OleStorage OpenSubStorage(string storageName, StorageMode grfMode)
      {
         // A cached wrapper is returned as is, whatever grfMode asks for.
         OleStorage oleStorage = FindSubStorage(storageName);
         if (oleStorage != null)
            return oleStorage;
         IStorage retStorage = null;
         try
         {
            mCOMStorage.OpenStorage(storageName, null, (uint)grfMode, IntPtr.Zero, 0, out retStorage);
         }
         catch (COMException comException)
         {
            throw new OleCOMException(storageName, "Failed to open sub storage.", comException);
         }
         // If COM returns no storage without throwing, null is returned and nothing is cached.
         if (null == retStorage)
         {
            oleStorage = null;
         }
         else
         {
            oleStorage = new OleStorage(retStorage, storageName);
            mSubStorages.Add(oleStorage);
         }
         return oleStorage;
      }
      /// <summary>
      /// Find SubStorage.
      /// </summary>
      private OleStorage FindSubStorage(string storageName)
      {
         foreach (OleStorage it in mSubStorages)
         {
            if (storageName == it.mStorageName)
               return it;
         }
         return null;
      }

      /// <summary>
      /// Creates stream.
      /// </summary>
      public OleStream CreateStream(string streamName)
      {
         StorageMode grfMode = StorageMode.Write | StorageMode.ShareExclusive | StorageMode.Create;
         return CreateStream(streamName, grfMode);
      }
      /// <summary>
      /// Creates stream.
      /// </summary>
      public OleStream CreateStream(string streamName, StorageMode grfMode)
      {
         System.Runtime.InteropServices.ComTypes.IStream stream = null;
         try
         {
            // Unlike OpenStream, this calls COM even when a wrapper of the name is cached, and the
            // Create flag replaces the existing stream.
            mCOMStorage.CreateStream(streamName, (uint)grfMode, 0, 0, out stream);
         }
         catch (COMException e)
         {
            throw new OleCOMException(streamName, "Failed to create stream.", e);
         }
         catch (Exception)
         {
            throw;
         }
         OleStream oleStream = new OleStream(stream, streamName);
         // The old wrapper of the same name leaves the cache without being disposed. When there is
         // none, Remove receives null and changes nothing.
         mStreams.Remove(FindStream(streamName));
         mStreams.Add(oleStream);
         return oleStream;
      }
      /// <summary>opens stream.</summary>
      /// <param name="streamName"> Name of the stream.</param>
      /// <param name="grfMode"> The storage mode.</param>
      /// <returns> The opened stream.</returns>
      public OleStream OpenStream(string streamName, StorageMode grfMode)
      {
         // A cached wrapper is returned whatever grfMode asks for, so the mode of the first open
         // holds.
         OleStream oleStream = FindStream(streamName);
         if (oleStream != null)
         {
            return oleStream;
         }
         System.Runtime.InteropServices.ComTypes.IStream stream;
         try
         {
            mCOMStorage.OpenStream(streamName, IntPtr.Zero, (uint)grfMode, 0, out stream);
         }
         catch (COMException comException)
         {
            throw new OleCOMException(streamName, "Failed to open stream.", comException);
         }
         if (COMStorage == null)
         {
            oleStream = null;
         }
         else
         {
            oleStream = new OleStream(stream, streamName);
            mStreams.Add(oleStream);
         }
         return oleStream;
      }
      /// <summary>
      /// 用Stream的名称查找Stream。从列表中找。
      /// </summary>
      private OleStream FindStream(string streamName)
      {
         foreach (OleStream it in mStreams)
         {
            if (it.StreamName == streamName)
               return it;
         }
         return null;
      }
      public OleStream ImportStream(string streamName, string strStreamFilePath)
      {
         StorageMode grfMode = StorageMode.Write | StorageMode.ShareExclusive | StorageMode.Create;
         return ImportStream(streamName, strStreamFilePath, grfMode);
      }
      public OleStream ImportStream(string streamName, string strStreamFilePath, StorageMode grfMode)
      {
         // The stream is created, replacing any existing one, before the path is checked. A null
         // path therefore throws with the new empty stream already in the storage.
         OleStream oleStream = CreateStream(streamName, grfMode);
         if (null == strStreamFilePath)
         {
            throw new ArgumentNullException();
         }
         oleStream.Import(strStreamFilePath);
         return oleStream;
      }
      public bool RemoveStream(string streamName)
      {
         // This returns false only when no COM storage is held; COM failures throw OleCOMException
         // instead.
         if (mCOMStorage != null)
         {
            try
            {
               // DestroyElement removes the element from the storage; the cached OleStream of
               // that name leaves the list with it.
               mCOMStorage.DestroyElement(streamName);
               mStreams.Remove(FindStream(streamName));
            }
            catch (COMException e)
            {
               throw new OleCOMException(streamName, "Failed to delete " + streamName, e);
            }
            return true;
         }
         return false;
      }

      /// <summary>Storage提交到文件或者上层的Storage</summary>
      public void Commit()
      {
         if (null != mCOMStorage)
         {
            try
            {
               // STGC_ONLYIFCURRENT makes the commit fail if the storage was changed through
               // another opening since this one opened. That COMException is rethrown as
               // OleCOMException.
               mCOMStorage.Commit((uint)STGC.STGC_ONLYIFCURRENT);
            }
            catch (COMException e)
            {
               throw new OleCOMException(mStorageName, "Failed to Commit storage.", e);
            }
            catch (Exception)
            {
               throw;
            }
         }
      }

      /// <summary>释放COM对象</summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      /// <summary>IDispose方法释放COM对象</summary>
      /// <param name="disposing"> 释放GC可以管理的对象</param>
      protected virtual void Dispose(bool disposing)
      {
         // Children are disposed before this storage's own COM object is released. The lists are
         // cleared only when disposing is true, so Dispose(false) leaves disposed wrappers in
         // them.
         foreach (OleStorage it in mSubStorages)
         {
            it.Dispose();
         }
         foreach (OleStream it in mStreams)
         {
            it.Dispose();
         }
         if (mCOMStorage != null)
         {
            // Setting the field to null after ReleaseComObject lets a later Dispose or COMStorage
            // assignment skip the release.
            Marshal.ReleaseComObject(mCOMStorage);
            mCOMStorage = null;
         }
         if (disposing)
         {
            mSubStorages.Clear();
            mStreams.Clear();
         }
      }
   }
}
