/*
 * Reads and writes a basic-information record kept as a named stream in an OLE compound file,
 * copying it through a temporary file in both directions. The read path exports the stream to
 * disk, takes a leading Int32 version, and lets it choose which class parses the rest. The write
 * path serializes into the temporary file, imports it into the stream, and commits the stream and
 * then the storage. Three concrete classes form a chain: each reads and writes its parent's fields
 * first and appends its own. Strings are an Int32 count of UTF-16 units followed by those units.
 */
using System;
using System.IO;
using System.Text;

using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
   /// <summary>当用户请求打开先前保存的文档时，最初读取基本信息。</summary>
   public abstract class BasicFileInfo
   {
      /// <summary>基本信息流的版本。</summary>
      public BasicFileInfoStreamVersion Version { get; protected set; }

      /// <summary>
      /// This is the default for OpenWorksetDefault in BasicFileInfoAtModelIdentity. Because it is
      /// static readonly and not const, it is read at run time rather than inlined into callers.
      /// </summary>
      public static readonly int sWorksetConfigType_Custom = 3;

      /// <summary>保护构造函数，用于继承。</summary>
      /// <param name="ver">版本信息。</param>
      protected BasicFileInfo(BasicFileInfoStreamVersion ver)
      {
         // Version is the number WriteBasicInfo emits first. Subclass constructors overwrite it
         // after this base constructor has run, so the most-derived class decides what is written.
         Version = ver;
      }

      /// <summary>确定存储是否包含客户端需要的信息。</summary>
      /// <param name="dataFormatVersion">数据格式版本。</param>
      /// <param name="rvtFilePath">存储基本信息的文件的路径。</param>
      /// <returns>从文件中提取的基本信息。</returns>
      public static BasicFileInfo ReadFromRVTFile(DataFormatVersion dataFormatVersion, string rvtFilePath)
      {
         // A missing file returns null before any storage is opened. That is the same result as
         // every later failure in this method, so a caller cannot tell the causes apart.
         if (!File.Exists(rvtFilePath))
            return null;

         //  打开存储和流
         StorageMode uOpenMode = StorageMode.ReadWrite | StorageMode.ShareExclusive;
         OleRootStorage rootStorage = new OleRootStorage();
         // tempFilePath stays null until GetTempFileName runs. This lets the finally block skip
         // deletion when the method returns before that point.
         string tempFilePath = null;

         try
         {
            // The mode asks for read-write access with exclusive sharing, even though this path
            // only reads.
            if (!rootStorage.Open(rvtFilePath, (int)uOpenMode))
               return null;

            ModelBasicFileInfoStream fileInfoStrm = new ModelBasicFileInfoStream(dataFormatVersion);
            // The name comes from the stream identifier held by ModelBasicFileInfoStream for the
            // basic-info type, and the stream is opened on the root storage. If a wrapper of that
            // name is already cached, OpenStream returns it.
            OleStream fileInfoOle = rootStorage.OpenStream(fileInfoStrm.getModelDataStreamIdentifierStreamName(), uOpenMode);
            // GetTempFileName creates an empty, uniquely named file. Export reopens it with
            // FileMode.Create and fills it with the stream's bytes.
            tempFilePath = Path.GetTempFileName();
            // Export reports I/O and COM failures as false rather than throwing, and here that
            // becomes a null result.
            if (!fileInfoOle.Export(tempFilePath))
               return null;

            //读取数据
            using (BinaryReader fileInfoStrmBinReader = new BinaryReader(File.Open(tempFilePath, FileMode.Open), Encoding.Unicode))
            {
               try
               {
                  // The version Int32 is consumed here, before any subclass reads. This matches
                  // BasicFileInfoAtModelIdentity.WriteBasicInfo, which writes it ahead of every
                  // field.
                  BasicFileInfoStreamVersion version = (BasicFileInfoStreamVersion)fileInfoStrmBinReader.ReadInt32();
                  BasicFileInfo info;

                  // Versions up to 5 get the model-identity layout, 6 through 13 the author
                  // layout, and anything higher the client-app-name layout. For example, a stored
                  // 14 selects BasicFileInfoAtClientAppName, and a negative number falls in the
                  // first branch. The returned object's Version keeps the value its constructor
                  // set, not the number read here.
                  if ((int)version <= 5)
                  {
                     info = new BasicFileInfoAtModelIdentity();
                  }
                  else if ((int)version <= 13)
                  {
                     info = new BasicFileInfoAtAuthor();
                  }
                  else
                  {
                     info = new BasicFileInfoAtClientAppName();
                  }
                  // Parse failures throw and are turned into null by the catch below. Examples are
                  // running past the end of the data, or a GUID string that Guid cannot parse.
                  info.ReadBasicInfo(fileInfoStrmBinReader);
                  return info;
               }
               catch (Exception)
               {
                  return null;
               }
            }
         }
         catch (Exception)
         {
            return null;
         }
         finally
         {
            // 删除临时文件.
            if (tempFilePath != null)
            {
               try
               {
                  File.Delete(tempFilePath);
               }
               catch (Exception)
               {
                  /*Ignore*/

               }
            }

            // This runs on every exit, including the early null returns, after the temporary file
            // is removed. This path passes false to Close, while WriteToRVTFile passes true.
            rootStorage.Close(false);
         }
      }

      /// <summary>将客户端BasicFileInfo信息写入RVT文件.</summary>
      /// <param name="rvtFilePath">存储基本信息的文件的路径。</param>
      /// <param name="dataFormatVersion">数据格式版本。</param>
      /// <param name="info">BasicfileInfo。</param>
      public static void WriteToRVTFile(string rvtFilePath, DataFormatVersion dataFormatVersion, BasicFileInfo info)
      {
         // A missing file, or a failed open just below, returns without writing and without
         // raising anything. Exceptions, by contrast, are rethrown.
         if (!File.Exists(rvtFilePath))
            return;

         StorageMode uOpenMode = StorageMode.ReadWrite | StorageMode.ShareExclusive;
         OleRootStorage rootStorage = new OleRootStorage();
         string tempFilePath = null;
         try
         {
            if (!rootStorage.Open(rvtFilePath, (int)uOpenMode))
               return;

            ModelBasicFileInfoStream fileInfoStrm = new ModelBasicFileInfoStream(dataFormatVersion);
            OleStream fileInfoOle = rootStorage.OpenStream(fileInfoStrm.getModelDataStreamIdentifierStreamName(), uOpenMode);
            // The path is assigned before the writer opens, so the finally block deletes the file
            // even if serialization throws.
            tempFilePath = Path.GetTempFileName();

            // Opening with Encoding.Unicode makes Write(char[]) emit two bytes per char, which is
            // what readString expects when it takes 2 * len bytes.
            using (BinaryWriter fileInfoStrmBinWriter = new BinaryWriter(File.Open(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None), Encoding.Unicode))
            {
               StringBuilder toDump = new StringBuilder();
               // This writes the version and every field in layout order. Because toDump is
               // non-null here, the readable dump text is also built alongside.
               info.WriteBasicInfo(fileInfoStrmBinWriter, toDump);
               // After the record come a length-prefixed newline string, the dump text as raw
               // UTF-16 chars, and another newline. ReadBasicInfo stops after the last field and
               // never reads this tail.
               fileInfoStrmBinWriter.Write(Environment.NewLine);
               string tempStr = toDump.ToString();
               fileInfoStrmBinWriter.Write(tempStr.ToCharArray());
               fileInfoStrmBinWriter.Write(Environment.NewLine);
            }
            // The using block has already closed the writer, so the file is complete before Import
            // truncates the OLE stream and copies the file in. A false result returns without
            // committing either level.
            if (!fileInfoOle.Import(tempFilePath))
               return;

            // The stream is committed before the root storage so that its changes are part of what
            // the storage then commits to the file.
            fileInfoOle.Commit();
            rootStorage.Commit();
         }
         catch (Exception)
         {
            // Write failures reach the caller, so a record that was not saved is not taken as
            // saved.
            throw;
         }
         finally
         {
            if (tempFilePath != null)
            {
               try
               {
                  File.Delete(tempFilePath);
               }
               catch (Exception)
               {
                  /*Ignore*/

               }
            }
            rootStorage.Close(true);
         }
      }

      /// <summary>
      /// This is called after the version Int32 has been consumed. Each override must read fields
      /// in exactly the order its WriteBasicInfo writes them.
      /// </summary>
      public abstract void ReadBasicInfo(BinaryReader binReader);

      /// <summary>
      /// toDump may be null, in which case only the binary record is produced and no dump text is
      /// built.
      /// </summary>
      public abstract void WriteBasicInfo(BinaryWriter binWriter, StringBuilder toDump);

      /// <summary>
      /// Reads an Int32 count of UTF-16 code units, then 2 * count bytes decoded with
      /// Encoding.Unicode whatever the reader's own encoding. For "ab", the bytes are 02 00 00 00
      /// 61 00 62 00. A count of zero or less gives an empty string and consumes only the four
      /// count bytes.
      /// </summary>
      protected static string readString(BinaryReader reader)
      {
         int len = reader.ReadInt32();
         if (len > 0)
         {
            // If fewer bytes remain than asked for, ReadBytes returns a shorter array and the
            // string comes out shorter instead of raising an error.
            byte[] bytes = reader.ReadBytes(2 * len);
            return new string(Encoding.Unicode.GetChars(bytes));
         }
         else
         {
            return string.Empty;
         }
      }

      /// <summary>
      /// Writes the layout readString reads. content.Length counts UTF-16 code units, so the count
      /// matches the char bytes only when the writer uses Encoding.Unicode. content must not be
      /// null, and an empty string writes just a zero count.
      /// </summary>
      protected static void writeString(BinaryWriter writer, string content)
      {
         writer.Write(content.Length);
         if (content.Length > 0)
            writer.Write(content.ToCharArray());
      }

   }

   /// <summary>基础文件信息。</summary>
   public class BasicFileInfoAtModelIdentity : BasicFileInfo
   {
      /// <summary>文档是否启用了工作共享。</summary>
      public bool IsWorkshared { get; set; }

      /// <summary>文档的当前状态。</summary>
      public WorksharingState WorksharingState { get; set; }

      /// <summary>运行任务的用户。</summary>
      public string Username { get; set; }

      /// <summary>中央模型文件的位置。</summary>
      public string CentralPath { get; set; }

      /// <summary>当前Revit内部版本。</summary>
      public string BuildVersion { get; set; }

      /// <summary>上一次保存该文档时的位置。</summary>
      public string SavedPath { get; set; }

      /// <summary>默认情况下，该文档是使用任何工作集都打开，是关闭还是打开的，这取决于用户已执行的工作。</summary>
      public int OpenWorksetDefault { get; set; }

      /// <summary>是否为Revit LT文件。</summary>
      public bool IsLT { get; set; }

      /// <summary>中心模型的标识</summary>
      public ModelIdentity CentralIdentity { get; set; }

      /// <summary>当文件最后保存时使用的区域设置。</summary>
      public string LocaleWhenSaved { get; set; }

      /// <summary>是否本地模型是否与中心模型同步。</summary>
      public bool AllLocalChangesSavedToCentral { get; set; }

      /// <summary>文档历史流中最后所代表的中心文件的版本。</summary>
      public int LatestCentralVersion { get; set; }

      /// <summary>文档历史流中最后所代表的中心文件版本的GUID值。</summary>
      public GUIDValue LatestCentralEpisodeGUID { get; set; }

      /// <summary>文档唯一版本的GUID。</summary>
      public GUIDValue UniqueDocumentVersionGUID { get; set; }

      /// <summary>文档唯一版本对应的保存次数。</summary>
      public int UniqueDocumentVersionSequence { get; set; }

      /// <summary>打开的模型的标识</summary>
      public ModelIdentity Identity { get; set; }

      /// <summary>构造函数。</summary>
      public BasicFileInfoAtModelIdentity()
      : base(BasicFileInfoStreamVersion.BFISV_ModelIdentity)
      {
         // The defaults describe a workshared central model with invalid identities and GUIDs. A
         // completed ReadBasicInfo replaces all of them.
         IsWorkshared = true;
         WorksharingState = WorksharingState.WS_Central;
         Username = string.Empty;
         CentralPath = string.Empty;
         BuildVersion = string.Empty;
         SavedPath = string.Empty;
         OpenWorksetDefault = BasicFileInfo.sWorksetConfigType_Custom;
         IsLT = false;
         CentralIdentity = ModelIdentity.InvalidModelIdentity;
         LocaleWhenSaved = "???";
         AllLocalChangesSavedToCentral = false;
         LatestCentralVersion = -1;
         LatestCentralEpisodeGUID = GUIDValue.Invalid;
         UniqueDocumentVersionGUID = GUIDValue.Invalid;
         UniqueDocumentVersionSequence = 0;
         Identity = ModelIdentity.InvalidModelIdentity;
      }

      /// <summary>阅读文件的基本信息。 读必须在这个类的字段一样的顺序。</summary>
      /// <param name="binReader">读入的基本信息。</param>
      public override void ReadBasicInfo(BinaryReader binReader)
      {
         // The field order here is the on-disk layout. The build-version slot is delegated to the
         // virtual read_BuildVersion, so a subclass can change the middle of the record while
         // still appending its own fields at the end.
         IsWorkshared = binReader.ReadBoolean();
         // The state is one byte cast to the enum. A byte with no matching member yields an
         // undefined enum value, not an error.
         WorksharingState = (WorksharingState)binReader.ReadByte();
         Username = BasicFileInfo.readString(binReader);
         CentralPath = BasicFileInfo.readString(binReader);
         // This slot sits between CentralPath and SavedPath. In BasicFileInfoAtAuthor it holds two
         // strings, Format and then BuildVersion.
         read_BuildVersion(binReader);
         SavedPath = BasicFileInfo.readString(binReader);
         OpenWorksetDefault = binReader.ReadInt32();
         IsLT = binReader.ReadBoolean();
         // GUIDs are stored as their string form. An empty or malformed string makes new Guid
         // throw FormatException, which ReadFromRVTFile turns into null.
         CentralIdentity = new ModelIdentity(new GUIDValue(new Guid(BasicFileInfo.readString(binReader))));  // Read the GUID as string.
         LocaleWhenSaved = BasicFileInfo.readString(binReader);
         AllLocalChangesSavedToCentral = binReader.ReadBoolean();
         LatestCentralVersion = binReader.ReadInt32();
         LatestCentralEpisodeGUID = new GUIDValue(new Guid(BasicFileInfo.readString(binReader))); // Read the GUID as string.
         UniqueDocumentVersionGUID = new GUIDValue(Guid.Parse(BasicFileInfo.readString(binReader)));
         // The save count is stored as decimal text, for example "7", and int.Parse throws on
         // empty or non-numeric text.
         UniqueDocumentVersionSequence = int.Parse(BasicFileInfo.readString(binReader));
         Identity = new ModelIdentity(new GUIDValue(new Guid(BasicFileInfo.readString(binReader)))); // Read the GUID as string.
      }

      /// <summary>按读取时的顺序写入基本信息，并可写入调试转储。</summary>
      /// <param name="binWriter">对应于文档信息的流的二进制编写器。</param>
      /// <param name="toDump">检查产生的调试信息。</param>
      public override void WriteBasicInfo(BinaryWriter binWriter, StringBuilder toDump)
      {
         // The version is written only here, at the root of the chain. Overrides must therefore
         // call base first to keep it at the start of the record.
         binWriter.Write((int)Version);

         binWriter.Write(IsWorkshared);
         if (toDump != null)
            toDump.Append("Worksharing: ");
         // The state byte is written whether or not the document is workshared; only the dump text
         // depends on IsWorkshared.
         binWriter.Write((byte)WorksharingState);
         if (IsWorkshared)
         {
            switch (WorksharingState)
            {
               case WorksharingState.WS_Local:
                  if (toDump != null)
                     toDump.Append("Local");
                  break;
               case WorksharingState.WS_Central:
                  if (toDump != null)
                     toDump.Append("Central");
                  break;
               case WorksharingState.WS_InProgress:
                  if (toDump != null)
                     toDump.Append("In progress");
                  break;
               case WorksharingState.WS_CreatedLocal:
                  if (toDump != null)
                     toDump.Append("Created Local");
                  break;
               default:
                  if (toDump != null)
                     toDump.Append("Unknown");
                  break;
            }
         }
         else
         {
            if (toDump != null)
               toDump.Append("Not enabled");
         }

         BasicFileInfo.writeString(binWriter, Username);
         if (toDump != null)
            toDump.AppendLine("Username: " + Username);

         BasicFileInfo.writeString(binWriter, CentralPath);
         if (toDump != null)
            toDump.AppendLine("Central Model Path: " + CentralPath);

         write_BuildVersion(binWriter, toDump);

         BasicFileInfo.writeString(binWriter, SavedPath);
         if (toDump != null)
            toDump.AppendLine("Last Save Path: " + SavedPath);

         binWriter.Write(OpenWorksetDefault);
         if (toDump != null)
            toDump.AppendLine(string.Format("Open Workset Default: {0}", OpenWorksetDefault));

         binWriter.Write(IsLT);
         if (toDump != null)
            toDump.AppendLine(string.Format("Revit LT File: {0}", IsLT));

         // Guid.ToString() without a format gives the hyphenated 36-character form, which new
         // Guid(string) in ReadBasicInfo accepts.
         BasicFileInfo.writeString(binWriter, CentralIdentity.IdentityGUID.GUID.ToString());
         if (toDump != null)
            toDump.AppendLine("Central Model Identity: " + CentralIdentity.IdentityGUID.GUID.ToString());

         BasicFileInfo.writeString(binWriter, LocaleWhenSaved);
         if (toDump != null)
            toDump.AppendLine("Locale When Saved: " + LocaleWhenSaved);

         binWriter.Write(AllLocalChangesSavedToCentral);
         if (toDump != null)
            toDump.AppendLine(string.Format("All Local Changes Saved To Central: {0}", AllLocalChangesSavedToCentral));

         // LatestCentralVersion is a raw Int32, while the episode GUID after it is a string.
         // ReadBasicInfo mirrors the same order.
         binWriter.Write(LatestCentralVersion);
         BasicFileInfo.writeString(binWriter, LatestCentralEpisodeGUID.GUID.ToString());
         if (toDump != null)
         {

            toDump.AppendLine(string.Format("Central model's version number corresponding to the last reload latest: {0}", LatestCentralVersion));
            toDump.AppendLine("Central model's episode GUID corresponding to the last reload latest: " + LatestCentralEpisodeGUID.ToString());
         }

         BasicFileInfo.writeString(binWriter, UniqueDocumentVersionGUID.GUID.ToString());
         // The count goes out as text, so 7 becomes a one-unit string: count 1 followed by the two
         // bytes of "7".
         BasicFileInfo.writeString(binWriter, UniqueDocumentVersionSequence.ToString());
         if (toDump != null)
         {
            toDump.AppendLine(string.Format("The unique document version identifier is {0} for {1} saves.", UniqueDocumentVersionGUID.GUID.ToString(), UniqueDocumentVersionSequence));
         }

         BasicFileInfo.writeString(binWriter, Identity.IdentityGUID.GUID.ToString());
         if (toDump != null)
            toDump.AppendLine("Model Identity: " + Identity.IdentityGUID.GUID.ToString());
      }

      /// <summary>
      /// This virtual hook fills the build-version slot. An override must stay paired with
      /// write_BuildVersion so both sides agree on how many strings the slot holds.
      /// </summary>
      public virtual void read_BuildVersion(BinaryReader binReader)
      {
         BuildVersion = BasicFileInfo.readString(binReader);
      }

      public virtual void write_BuildVersion(BinaryWriter binWriter, StringBuilder toDump)
      {
         BasicFileInfo.writeString(binWriter, BuildVersion);
         if (toDump != null)
            toDump.AppendLine("Revit Build: " + BuildVersion);
      }
   }

   /// <summary>包含作者信息的基本文件信息。</summary>
   public class BasicFileInfoAtAuthor : BasicFileInfoAtModelIdentity
   {
      /// <summary>验证模型是否需要在 Cloud 模型服务器上保存文档。</summary>
      public bool IsSingleUserCloudModel { get; set; }

      /// <summary>本机文件的格式。</summary>
      public string Format { get; set; }

      /// <summary>文档的Creator。</summary>
      public string Author { get; set; }

      /// <summary>构造函数。</summary>
      public BasicFileInfoAtAuthor()
      {
         // The base constructor has already set Version to BFISV_ModelIdentity, so this assignment
         // is what makes the object write BFISV_Author.
         Version = BasicFileInfoStreamVersion.BFISV_Author;
         Format = string.Empty;
         IsSingleUserCloudModel = false;
         Author = "Autodesk Revit";
      }

      /// <summary>从其他流读基本信息。</summary>
      /// <param name="binReader">读入的基本信息的二进制读取器。</param>
      public override void ReadBasicInfo(BinaryReader binReader)
      {
         // The base reads the shared fields and calls this class's read_BuildVersion for the slot
         // in the middle. The cloud flag and Author follow at the end.
         base.ReadBasicInfo(binReader);

         IsSingleUserCloudModel = binReader.ReadBoolean();
         Author = BasicFileInfo.readString(binReader);
      }

      /// <summary>将基本信息与信息进行分析的程序使用的基础上写在所有的保存到rvt二进制写入器的RVTFileInfo流。</summary>
      /// <param name="binWriter">用于RVTFileInfo流。</param>
      /// <param name="toDump">用于调试检查。</param>
      public override void WriteBasicInfo(BinaryWriter binWriter, StringBuilder toDump)
      {
         // This matches ReadBasicInfo: the base fields, including the leading version, come first,
         // then the cloud flag and Author.
         base.WriteBasicInfo(binWriter, toDump);

         binWriter.Write(IsSingleUserCloudModel);
         if (toDump != null)
            toDump.AppendLine(string.Format("Model is singleUserCloudModel: {0}", IsSingleUserCloudModel));
         BasicFileInfo.writeString(binWriter, Author);
         if (toDump != null)
            toDump.AppendLine("Author: " + Author);
      }

      /// <summary>读取从流软件格式字符串和带有版本信息的保存文件中的格式。</summary>
      /// <param name="binReader">RVTFileInfo流。</param>
      public override void read_BuildVersion(BinaryReader binReader)
      {
         // Format precedes BuildVersion, so this layout holds one more string in that slot than
         // the model-identity layout.
         Format = BasicFileInfo.readString(binReader);
         BuildVersion = BasicFileInfo.readString(binReader);
      }

      /// <summary>将基本信息转储到软件格式在所有的保存运行副本调试信息的写入器字符串。</summary>
      /// <param name="binWriter">用于RVTFileInfo流。</param>
      /// <param name="toDump">用于调试检查。</param>
      public override void write_BuildVersion(BinaryWriter binWriter, StringBuilder toDump)
      {
         BasicFileInfo.writeString(binWriter, Format);
         if (toDump != null)
            toDump.Append("Format: " + Format);
         BasicFileInfo.writeString(binWriter, BuildVersion);
         if (toDump != null)
            toDump.Append("Build: " + BuildVersion);
      }
   }

   /// <summary>包含客户端程序名的基本文件信息。</summary>
   public class BasicFileInfoAtClientAppName : BasicFileInfoAtAuthor
   {
      /// <summary>模型保存的程序。</summary>
      public string ClientAppName { get; set; }

      /// <summary>构造函数。</summary>
      public BasicFileInfoAtClientAppName()
      {
         // This runs after both parent constructors, so the version written becomes
         // BFISV_ClientAppName.
         Version = BasicFileInfoStreamVersion.BFISV_ClientAppName;
         ClientAppName = "RevitApplication";
      }

      /// <summary>从这个流读取基本信息。</summary>
      /// <param name="binReader">读取信息的流。</param>
      public override void ReadBasicInfo(BinaryReader binReader)
      {
         // ClientAppName is the last field, read after everything the author layout holds.
         base.ReadBasicInfo(binReader);

         ClientAppName = BasicFileInfo.readString(binReader);
      }

      /// <summary>将基本信息与信息进行分析的程序使用的基础上写在所有的保存到rvt二进制写入器的RVTFileInfo流。</summary>
      public override void WriteBasicInfo(BinaryWriter binWriter, StringBuilder toDump)
      {
         // The write order mirrors ReadBasicInfo: all author-layout fields, then ClientAppName.
         base.WriteBasicInfo(binWriter, toDump);

         BasicFileInfo.writeString(binWriter, ClientAppName);
         if (toDump != null)
            toDump.AppendLine("ClientAppName: " + ClientAppName);
      }
   }
}
