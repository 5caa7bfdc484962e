using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Dorvanex;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;
using Autodesk.Revit.RS.Common.ClientServer.Helper.VersionManager;


namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
   /// <summary>
   /// RVT file helper
   /// </summary>
   public class RvtFile
   {
      // STG_E_FILENOTFOUND
      private const int ErrorCodeStreamDoesNotExist = unchecked((int)0x80030002);

      /// <summary>
      /// Generate Revit model file(rvt) from model data folder
      /// </summary>
      /// <param name="strModelDataPath">The path of model data folder</param>
      /// <param name="dataFormatVersion">The model data format version to which to read</param>
      /// <param name="strRvtFilePath">The rvt file output path</param>
      /// <param name="resetOpenWorksetDefault">Whether to reset the open workset default to custom type.</param>
      public static void GenerateRvtFile(
          string strModelDataPath,
          DataFormatVersion dataFormatVersion,
          string strRvtFilePath,
          ModelIdentity thisModelId,
          ModelIdentity centralModelId,
          bool resetOpenWorksetDefault = false
          )
      {
         // Any existing file at the output path is deleted so that a new compound file can be
         // created in its place.
         Guard.IsNullOrWhiteSpace(strRvtFilePath, "strRvtFilePath");
         if (File.Exists(strRvtFilePath))
         {
            File.Delete(strRvtFilePath);
         }

         using (IModelDataVersionManager versionManager = new ModelDataVersionManager(strModelDataPath, dataFormatVersion))
         {
            IDictionary<string, string> nonElementType2DataFiles = new Dictionary<string, string>();
            IDictionary<int, string> elemDataFiles = new Dictionary<int, string>();
            IDictionary<int, string> steelIncrementDataFiles = new Dictionary<int, string>();

            // When the version manager reports no latest files, no rvt file is written and no
            // exception is thrown.
            if (versionManager.GetLatestStreamFiles(nonElementType2DataFiles, elemDataFiles, steelIncrementDataFiles))
            {
               #region Generate rvt file
               using (OleRootStorage rvtFile = new OleRootStorage())
               {
                  if (!rvtFile.Create(strRvtFilePath))
                  {
                     throw new IOException("Cannot create " + strRvtFilePath);
                  }

                  // Get last data stream type of the data format version
                  ModelDataStreamType lastDataStreamType = getLastModelDataStreamType(dataFormatVersion);
                  // The no-merge pass creates every sub storage fresh, since the file was just
                  // created and has none yet.
                  constructRvtFile(
                      rvtFile, lastDataStreamType,
                      nonElementType2DataFiles, elemDataFiles, steelIncrementDataFiles,
                      null, false /* no merge */
                      );
               } // RvtFile closes under the Dispose function.
                 #endregion

               // Update the latest Basic File Info properties.
               updateLatestBasicFileInfoProperties(strRvtFilePath, dataFormatVersion, thisModelId, centralModelId, resetOpenWorksetDefault);
            }
         } // Close of ModelDataVersionInfoManager.
      }


      /// <summary>
      /// Update Revit model file(rvt) with model data. 
      /// NOTE: Expect an existing rvt file and also the format version of model data in server is same with the latest rvt. 
      /// </summary>
      /// <param name="strModelDataPath">The path of model data folder</param>
      /// <param name="dataFormatVersion">The model data format version to which to read and update.</param>
      /// <param name="strRvtFilePath">The rvt file output path</param>
      /// <param name="deletedElemStreamNames">The element streams that would be removed from the rvt file.</param>
      public static void UpdateRvtFile(string strModelDataPath, DataFormatVersion dataFormatVersion, string strRvtFilePath,
          IEnumerable<string> deletedElemStreamNames)
      {
         Guard.IsNullOrWhiteSpace(strRvtFilePath, "strRvtFilePath");

         if (!File.Exists(strRvtFilePath))
         {
            // An update merges into an existing file, so a missing file is an error rather than a
            // cue to generate one.
            throw new FileNotFoundException("UpdateRvtFileWithModelDataFolder expected file existence.", strRvtFilePath);
         }

         // Read the basic file info from the download rvt.
         var downloadBasicFileInfo = readBasicFileInfo(strRvtFilePath, dataFormatVersion);

         // Open model data storages
         using (IModelDataVersionManager versionManager = new ModelDataVersionManager(strModelDataPath, dataFormatVersion))
         {
            IDictionary<string, string> nonElementType2DataFiles = new Dictionary<string, string>();
            IDictionary<int, string> elemDataFiles = new Dictionary<int, string>();
            IDictionary<int, string> steelIncrementDataFiles = new Dictionary<int, string>();

            if (versionManager.GetLatestStreamFiles(nonElementType2DataFiles, elemDataFiles, steelIncrementDataFiles))
            {
               #region Update rvt file
               // Open a revit file (rvt).
               using (OleRootStorage rvtFile = new OleRootStorage())
               {
                  // There is only one writer at the same time => ShareExclusive
                  StorageMode ReadWriteMode = StorageMode.ReadWrite | StorageMode.ShareExclusive;
                  // The exclusive share mode means a second writer fails to open the file instead
                  // of interleaving its writes.
                  if (!rvtFile.Open(strRvtFilePath, Convert.ToInt32(ReadWriteMode)))
                  {
                     throw new IOException("Cannot open " + strRvtFilePath);
                  }

                  // Get last data stream type of the data format version
                  ModelDataStreamType lastDataStreamType = getLastModelDataStreamType(dataFormatVersion);
                  // With merge on, existing sub storages are opened and reused, and the listed
                  // element streams are removed afterwards.
                  constructRvtFile(
                      rvtFile, lastDataStreamType,
                      nonElementType2DataFiles, elemDataFiles, steelIncrementDataFiles,
                      deletedElemStreamNames, true /* use merge */
                      );
               }
               #endregion

               // Merge the last updates into basic file info.
               if ((int)downloadBasicFileInfo.Version >= 10 &&
                  downloadBasicFileInfo is BasicFileInfoAtModelIdentity modelDataBasicFileInfo)
               {
                  // Basic file info is rewritten only for format version 10 and up, where it
                  // carries model identities, and it keeps the identities already in the
                  // downloaded file.
                  updateLatestBasicFileInfoProperties(strRvtFilePath, dataFormatVersion, modelDataBasicFileInfo.Identity, modelDataBasicFileInfo.CentralIdentity, false);
               }
            }
         } // Close of ModelDataVersionInfoManager.
      }


      /// <summary>
      /// The file's basic file info is rewritten only when it is version 10 or later and of the
      /// identity-aware type; otherwise the file is left unchanged.
      /// </summary>
      static void updateLatestBasicFileInfoProperties(
          string strRvtFilePath,
          DataFormatVersion dataFormatVersion,
          ModelIdentity thisModelId,
          ModelIdentity centralModelId,
          bool resetOpenWorksetDefault
          )
      {
         try
         {
            // Read the download rvt's basic file info.
            BasicFileInfo downloadBfi = BasicFileInfo.ReadFromRVTFile(dataFormatVersion, strRvtFilePath);

            // Use the 'current' downloaded model's basic file info.
            if (downloadBfi != null && (int)downloadBfi.Version >= 10 &&
               downloadBfi is BasicFileInfoAtModelIdentity downloadBfiAtModelID)
            {
               downloadBfiAtModelID.Identity = thisModelId;
               downloadBfiAtModelID.CentralIdentity = centralModelId;
               // A model whose own identity equals its central identity is treated as not shared;
               // any other pair marks it as workshared.
               downloadBfiAtModelID.WorksharingState = thisModelId == centralModelId ? WorksharingState.NotShared : WorksharingState.Workshared;

               // Set the OpenWorksetDefault as server does for new Revit file uploaded.
               if (resetOpenWorksetDefault)
               {
                  downloadBfiAtModelID.OpenWorksetDefault = BasicFileInfo.sWorksetConfigType_Custom;
               }

               // Write the basic file info back
               BasicFileInfo.WriteToRVTFile(strRvtFilePath, dataFormatVersion, downloadBfiAtModelID);
            }
         }
         catch (Exception)
         {
            throw;
         }
      }


      /// <summary>
      /// Read rvt basic file info.
      /// </summary>
      /// <param name="strRvtFilePath">The rvt file output path</param>
      /// <param name="dataFormatVersion">The model data format version to which to read.</param>
      static BasicFileInfo readBasicFileInfo(string strRvtFilePath, DataFormatVersion dataFormatVersion)
      {
         try
         {
            // Read the download rvt's basic file info.
            return BasicFileInfo.ReadFromRVTFile(dataFormatVersion, strRvtFilePath);
         }
         catch (Exception)
         {
            throw;
         }
      }


      /// <summary>
      /// Get the last model data stream type of the data format version
      /// </summary>
      /// <param name="dataFormatVersion">The model data format version to which to read and generate</param>
      /// <returns></returns>
      static ModelDataStreamType getLastModelDataStreamType(DataFormatVersion dataFormatVersion)
      {
         // Any format version not listed below is treated as having every stream type up to link
         // data.
         ModelDataStreamType lastDataStreamType = ModelDataStreamType.mdstLinkData;
         switch (dataFormatVersion)
         {
            case DataFormatVersion.First:
               lastDataStreamType = ModelDataStreamType.mdstBasicFileInfo;
               break;
            // Both of these versions end their stream list at transmission data.
            case DataFormatVersion.HaveContentDocumentsStream:
            case DataFormatVersion.HaveTransmissionDataStream:
               lastDataStreamType = ModelDataStreamType.mdstTransmissionData;
               break;
            case DataFormatVersion.HaveProjectInformationStream:
               lastDataStreamType = ModelDataStreamType.mdstProjectInformation;
               break;
            case DataFormatVersion.HaveLinkDataStream:
               lastDataStreamType = ModelDataStreamType.mdstLinkData;
               break;
            default:
               lastDataStreamType = ModelDataStreamType.mdstLinkData;
               break;
         }

         return lastDataStreamType;
      }


      /// <summary>
      /// Import data streams into a rvt file.
      /// </summary>
      /// <param name="rvtFile">A rvt file</param>
      /// <param name="lastDataStreamType"></param>
      /// <param name="nonElemDataFiles"></param>
      /// <param name="elemDataFiles"></param>
      /// <param name="steelIncrementDataFiles"></param>
      /// <param name="deletedElemStreamNames"></param>
      /// <param name="useMerge"></param>
      static void constructRvtFile(OleRootStorage rvtFile, ModelDataStreamType lastDataStreamType,
          IDictionary<string, string> nonElemDataFiles, IDictionary<int, string> elemDataFiles, IDictionary<int, string> steelIncrementDataFiles,
          IEnumerable<string> deletedElemStreamNames, bool useMerge)
      {
         try
         {
            // Cache the opened or created ole storages
            IDictionary<string, OleStorage> oleStoragePathMap = new Dictionary<string, OleStorage>();

            // Non-element streams are written in enum order up to the last type for the version,
            // so the enum order must match the order in which each version added streams.
            for (ModelDataStreamType modelDataStreamType = ModelDataStreamType.mdstGlobalData; modelDataStreamType <= lastDataStreamType; modelDataStreamType++)
            {
               // Link data is never imported here, even for versions whose last type is link data.
               if (modelDataStreamType == ModelDataStreamType.mdstLinkData)
               {
                  // Skip link data, deal in idfl (link data step)
                  continue;
               }

               ModelDataStreamIdentifier modelDataIdentifier = new ModelDataStreamIdentifier(modelDataStreamType);
               string oleStoragePath = modelDataIdentifier.SubStorage;

               OleStorage oleStorage;
               // A stream with no sub storage path is written straight into the root storage.
               if (string.IsNullOrEmpty(oleStoragePath))
               {
                  // use root storage
                  oleStorage = rvtFile;
               }
               else if (oleStoragePathMap.ContainsKey(oleStoragePath))
               {
                  // use cached sub storage
                  oleStorage = oleStoragePathMap[oleStoragePath];
               }
               else
               {
                  // make a new sub storage
                  if (useMerge)
                  {
                     // There is only one writer at the same time => ShareExclusive
                     oleStorage = rvtFile.OpenSubStorage(oleStoragePath, StorageMode.ReadWrite | StorageMode.ShareExclusive);
                     // When merging, a sub storage missing from the existing file is created
                     // rather than treated as an error.
                     if (oleStorage == null) // 2017 process id, res id cannot be found
                     {
                        oleStorage = rvtFile.CreateSubStorage(oleStoragePath);
                     }
                  }
                  else
                  {
                     oleStorage = rvtFile.CreateSubStorage(oleStoragePath);
                  }
                  if (oleStorage != null)
                  {
                     oleStoragePathMap.Add(oleStoragePath, oleStorage);
                  }
                  else
                  {
                     throw new Exception(string.Format("Failed to create or open storage '{0}", oleStoragePath));
                  }
               }


               // Import stream
               string dataName = modelDataIdentifier.DataName;
               // Each stream up to the last type must have an existing data file; only a missing
               // preview is tolerated.
               if (nonElemDataFiles.ContainsKey(dataName) && File.Exists(nonElemDataFiles[dataName]))
               {
                  oleStorage.ImportStream(modelDataIdentifier.StreamName, nonElemDataFiles[dataName]);
               }
               else if (modelDataStreamType != ModelDataStreamType.mdstPreview)
               {
                  // Dont throw exception if missing preview
                  throw new FileNotFoundException("Not found data file.", dataName);
               }
            } // End of for, non element data type

            #region Construct element stream data
            ModelDataStreamIdentifier elemDataIdentifier = new ModelDataStreamIdentifier(ModelDataStreamType.mdstElementStream);

            OleStorage elemStorage;
            if (useMerge)
            {
               // There is only one writer at the same time => ShareExclusive
               elemStorage = rvtFile.OpenSubStorage(elemDataIdentifier.SubStorage, StorageMode.ReadWrite | StorageMode.ShareExclusive);
               if (elemStorage == null) // 2017 process id, res id cannot be found
               {
                  elemStorage = rvtFile.CreateSubStorage(elemDataIdentifier.SubStorage);
               }
            }
            else
            {
               elemStorage = rvtFile.CreateSubStorage(elemDataIdentifier.SubStorage);
            }
            if (elemStorage == null)
            {
               throw new Exception(string.Format("Failed to create or open elemStorage '{0}", elemDataIdentifier.SubStorage));
            }

            // Element streams are named by their integer id in decimal form, for example id 42 is
            // written as stream "42".
            foreach (var elementId in elemDataFiles.Keys)
            {
               elemStorage.ImportStream(elementId.ToString(), elemDataFiles[elementId]);
            }
            #endregion Construct element stream data

            #region Construct steel increment stream data
            var steelIncrementIdentifier = new ModelDataStreamIdentifier(ModelDataStreamType.mdstSteelIncrementStream);

            OleStorage steelIncrementStorage;
            if (useMerge)
            {
               // There is only one writer at the same time => ShareExclusive
               steelIncrementStorage = rvtFile.OpenSubStorage(steelIncrementIdentifier.SubStorage, StorageMode.ReadWrite | StorageMode.ShareExclusive);
               if (steelIncrementStorage == null) // 2017 process id, res id cannot be found
               {
                  steelIncrementStorage = rvtFile.CreateSubStorage(steelIncrementIdentifier.SubStorage);
               }
            }
            else
            {
               steelIncrementStorage = rvtFile.CreateSubStorage(steelIncrementIdentifier.SubStorage);
            }
            if (steelIncrementStorage == null)
            {
               throw new Exception(string.Format("Failed to create or open steel increment storage '{0}", steelIncrementIdentifier.SubStorage));
            }

            foreach (var incrementId in steelIncrementDataFiles.Keys)
            {
               steelIncrementStorage.ImportStream(incrementId.ToString(), steelIncrementDataFiles[incrementId]);
            }
            #endregion Construct steel increment stream data

            #region Remove useless element streams
            // Deleting a stream that is already gone is ignored; any other COM error stops the
            // merge.
            if (useMerge && deletedElemStreamNames != null)
            {
               foreach (var elemStreamName in deletedElemStreamNames)
               {
                  try
                  {
                     elemStorage.RemoveStream(elemStreamName);
                  }
                  catch (OleCOMException oleCOMException)
                  {
                     // STG_E_FILENOTFOUND marks the stream as already absent.
                     if (oleCOMException.ErrorCode != ErrorCodeStreamDoesNotExist)
                     {
                        throw;
                     }
                  }
               }
            }
            #endregion Remove useless element streams

            // Close the rvt file and keep the changes.
            rvtFile.Close(true);
         }
         catch (Exception)
         {
            //delete the temporary file
            string tempFilePath = rvtFile.StoragePath;
            // On any failure the file is closed without keeping changes and then deleted, so a
            // failed merge also removes the file it started from.
            rvtFile.Close(false);
            // A failed delete is swallowed so that the original exception is the one rethrown.
            try
            {
               File.Delete(tempFilePath);
            }
            catch (Exception)
            {
            }
            throw;
         }
      }
   }
}
