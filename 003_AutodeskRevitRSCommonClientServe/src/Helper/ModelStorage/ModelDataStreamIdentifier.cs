/*
 * Maps a model stream type to the names used to locate it in a compound file: a short data name,
 * the stream name, and the sub-storage holding it, where null means the root. The type is the only
 * state, set once in the constructor. The name properties and IsElementStream derive their result
 * from it, and ordering uses it too. The properties are virtual, so a derived identifier can
 * supply other names.
 */
using System;
using System.IO;

using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;
using Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
   /// <summary>
   /// Model data stream identifiers; datafile properties like a buffer cache points to stream like this for datafile stream payloads.
   /// </summary>
   public class ModelDataStreamIdentifier : IComparable<ModelDataStreamIdentifier>
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="streamType"> The type of Stream.</param>
      public ModelDataStreamIdentifier(ModelDataStreamType streamType)
      {
         mModelDataStreamType = streamType;
      }

      /// <summary>
      /// Retrieve Type of this model stream identifier.
      /// </summary>
      public ModelDataStreamType StreamType
      {
         get { return mModelDataStreamType; }
      }

      /// <summary>
      /// Retrieve name of this model stream identifier.
      /// </summary>
      public virtual string DataName
      {
         get
         {
            // The default branch gives every type a name. mdstElementStream and any unlisted type
            // yield "elementstream".
            switch (mModelDataStreamType)
            {
               case ModelDataStreamType.mdstGlobalData: return "global";
               case ModelDataStreamType.mdstHistoryTable: return "history";
               case ModelDataStreamType.mdstElementTable: return "elemtable";
               case ModelDataStreamType.mdstWorksetTable: return "partitiontable";
               case ModelDataStreamType.mdstIncrementTable: return "incrementtable";
               case ModelDataStreamType.mdstFormats: return "formats";
               case ModelDataStreamType.mdstContents: return "contents";
               case ModelDataStreamType.mdstPreview: return "preview";
               case ModelDataStreamType.mdstBasicFileInfo: return "basicfileinfo";
               case ModelDataStreamType.mdstContentDocuments: return "contentdocuments";
               case ModelDataStreamType.mdstTransmissionData: return "transmissiondata";
               case ModelDataStreamType.mdstProjectInformation: return "projectinformation";
               case ModelDataStreamType.mdstLinkData: return "linkdata";
               case ModelDataStreamType.mdstSteelIncrementStream: return "steelincrementstream";
               default: return "elementstream";
            }
         }
      }

      /// <summary>
      /// Retrieve name of the data stream.
      /// </summary>
      public virtual string StreamName
      {
         get
         {
            // Global data and formats share the stream name "Latest" and are told apart by
            // SubStorage, "Global" versus "Formats". Types without a case, mdstElementStream and
            // mdstSteelIncrementStream among them, throw ArgumentException.
            switch (mModelDataStreamType)
            {
               case ModelDataStreamType.mdstGlobalData: return "Latest";
               case ModelDataStreamType.mdstHistoryTable: return "History";
               case ModelDataStreamType.mdstElementTable: return "ElemTable";
               case ModelDataStreamType.mdstWorksetTable: return "PartitionTable";
               case ModelDataStreamType.mdstIncrementTable: return "DocumentIncrementTable";
               case ModelDataStreamType.mdstFormats: return "Latest";
               case ModelDataStreamType.mdstContents: return "Contents";
               case ModelDataStreamType.mdstPreview: return "RevitPreview4.0";
               case ModelDataStreamType.mdstBasicFileInfo: return "BasicFileInfo";
               case ModelDataStreamType.mdstContentDocuments: return "ContentDocuments";
               case ModelDataStreamType.mdstTransmissionData: return "TransmissionData";
               case ModelDataStreamType.mdstProjectInformation: return "ProjectInformation";
               case ModelDataStreamType.mdstLinkData: return "LinkData";
               default:
               {
                  throw new ArgumentException("Invalid stream type.");
               }
            }
         }
      }

      /// <summary>
      /// Retrieve name of the Sub storage if exist.
      /// </summary>
      public virtual string SubStorage
      {
         get
         {
            // Null means the stream sits directly in the root storage. Types without a case,
            // mdstLinkData included, throw ArgumentException, so a type can have a stream name and
            // still throw here.
            switch (mModelDataStreamType)
            {
               case ModelDataStreamType.mdstGlobalData:
               case ModelDataStreamType.mdstHistoryTable:
               case ModelDataStreamType.mdstElementTable:
               case ModelDataStreamType.mdstWorksetTable:
               case ModelDataStreamType.mdstIncrementTable:
               case ModelDataStreamType.mdstContentDocuments: return "Global";
               case ModelDataStreamType.mdstFormats: return "Formats";
               case ModelDataStreamType.mdstContents: return null;
               case ModelDataStreamType.mdstPreview: return null;
               // Element and steel-increment streams have a sub-storage here but no stream name
               // case in this class.
               case ModelDataStreamType.mdstElementStream: return "Partitions";
               case ModelDataStreamType.mdstSteelIncrementStream: return "SteelModelIncrements";
               // The basic-info stream has no sub-storage, which matches BasicFileInfo opening it
               // directly on the root storage.
               case ModelDataStreamType.mdstBasicFileInfo:
               case ModelDataStreamType.mdstTransmissionData:
               case ModelDataStreamType.mdstProjectInformation: return null;
               default:
               {
                  throw new ArgumentException("Invalid stream type.");
               }
            }
         }
      }

      /// <summary> Retrieve true if this is an element stream identifier. </summary>
      [Obsolete]
      public bool IsElementStream
      {
         get
         {
            // This is true for both the element type and the steel-increment type.
            return mModelDataStreamType == ModelDataStreamType.mdstElementStream
                   || mModelDataStreamType == ModelDataStreamType.mdstSteelIncrementStream;
         }
      }

      /// <summary>
      /// Compare the obj stream identifier with this one.
      /// </summary>
      /// <param name="otherStreamId">The other stream id.</param>
      public virtual int CompareTo(ModelDataStreamIdentifier otherStreamId)
      {
         // A null other places this identifier after it, giving 1. Otherwise the enum's underlying
         // values decide, so two identifiers of the same type compare as 0 even if a derived class
         // names them differently.
         if (otherStreamId == null)
            return 1;
         return mModelDataStreamType.CompareTo(otherStreamId.StreamType);
      }

      private ModelDataStreamType mModelDataStreamType;
   }
}
