/*
 * Serves as a base for objects that handle one non-element stream of a model. The constructor
 * fixes the stream identifier and the data format version. The lookup method asks a version
 * manager for the latest stream files in a model data folder and returns the file for this
 * stream's data name.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Helper.VersionManager;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
   public abstract class ModelNonElementStreamBase
   {
      #region Member Variables
      protected ModelDataStreamIdentifier m_ModelDataStreamIdentifier;
      protected DataFormatVersion m_DataFormatVersion;
      #endregion

      #region Constructors
      protected ModelNonElementStreamBase(DataFormatVersion dataFormatVersion, ModelDataStreamType streamType)
      {
         // Element and steel increment streams are rejected because the version manager returns
         // them in maps keyed by integer id rather than by data name.
         if (streamType == ModelDataStreamType.mdstElementStream || streamType == ModelDataStreamType.mdstSteelIncrementStream)
         {
            throw new ArgumentException("stream type should not be element stream!");
         }
         m_ModelDataStreamIdentifier = new ModelDataStreamIdentifier(streamType);

         m_DataFormatVersion = dataFormatVersion;
      }
      #endregion

      #region Protected methods

      /// <summary>
      /// Returns an empty string when the version manager reports failure or holds no file for this
      /// stream's data name, and only the non-element map is consulted. The manager is disposed
      /// before the final lookup, which reads only the local dictionary.
      /// </summary>
      protected virtual string getLastestStreamFileFromModelDataFolder(string modelDataFolderPath)
      {
         IDictionary<string, string> nonElementType2DataFiles = new Dictionary<string, string>();
         IDictionary<int, string> elemDataFiles = new Dictionary<int, string>();
         IDictionary<int, string> steelIncrementDataFiles = new Dictionary<int, string>();

         using (IModelDataVersionManager versionManager = new ModelDataVersionManager(modelDataFolderPath, m_DataFormatVersion))
         {
            if (versionManager.GetLatestStreamFiles(nonElementType2DataFiles, elemDataFiles, steelIncrementDataFiles) == false)
            {
               return string.Empty;
            }
            if (!nonElementType2DataFiles.ContainsKey(m_ModelDataStreamIdentifier.DataName))
            {
               return string.Empty;
            }
         }

         return nonElementType2DataFiles[m_ModelDataStreamIdentifier.DataName];
      }
      #endregion
   }
}
