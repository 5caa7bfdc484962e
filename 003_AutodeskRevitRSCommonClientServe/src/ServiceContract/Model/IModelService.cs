#region Namespaces
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Message;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.System;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.TransactionalSafety;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.ModelAccess;
#endregion // Namespaces

namespace Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model
{
   #region Service Contract
   /// <summary>
   /// Service contract of the model service.
   /// </summary>
   [ServiceContract(Namespace = "http://Autodesk.Revit.RevitServer.Services.Protected.Model")]
   public interface IModelService
   {
      #region Service Health
      /// <summary>
      /// Asynchronously indicates if the service is alive.
      /// </summary>
      [OperationContract(Name = "IsServiceAlive")]
      [FaultContract(typeof(ServiceFault))]
      Task<Boolean> IsServiceAliveAsync();
      #endregion // Service Health

      #region Model      
      /// <summary>
      /// Asynchronously determines if the model exists.
      /// </summary>
      [OperationContract(Name = "Exists")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<Boolean> ModelExistsAsync(ServiceModelSessionToken sessionToken);

      /// <summary>
      /// Asynchronously checks if a model specified by a path exists.
      /// </summary>
      [OperationContract(Name = "ModelExists")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<bool> ModelExistsAsync(ServiceSessionToken sessionToken, string strModelPath);

      /// <summary>
      /// Asynchronously returns unique identifier associated with a model.
      /// 
      ///		modelPath = Specify the dataStorage path or revit path if useForAccess = false.
      ///                Specify the revit path by default. If you specify the dataStorage path,
      ///                please set useForAccess = true.
      /// </summary>   
      [OperationContract(Name = "IdentifyModel")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<ModelIdentity> IdentifyModelAsync(ServiceSessionToken sessionToken, string modelPath, bool bUsedForAccess);

      /// <summary>
      /// Asynchronously returns the model data storage location. The returned path is relative to the server's service root.
      /// </summary>
      [OperationContract(Name = "LocateModel")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<string> LocateModelAsync(ServiceModelSessionToken sessionToken);

      /// <summary>
      /// Asynchronously returns the model data format version.
      /// </summary>
      [OperationContract(Name = "ModelDataFormatVersion")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<DataFormatVersion> ModelDataFormatVersionAsync(ServiceModelSessionToken sessionToken);
      #endregion // Model

      #region Debug
      /// <summary>
      /// Check health of the model service on the server
      /// </summary> 
      [OperationContract(Name = "CheckHealth")]
      [FaultContract(typeof(ServiceFault))]
      Task<string> CheckHealthAsync(int depthOfCheck);

      /// <summary>
      /// Add the client log as a server log.
      /// </summary> 
      [OperationContract(Name = "TimingLog")]
      [FaultContract(typeof(ServiceFault))]
      Task TimingLogAsync(double time, string logString);
      #endregion

      #region Model Creation
      /// <summary>
      /// Async method to create a new model and allocate new ModelGUID.
      /// </summary>      
      [OperationContract(Name = "CreateModel")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAlreadyExistsFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<ModelIdentity> CreateModelAsync(ServiceModelSessionToken sessionToken, string strModelPath,
                                           ProductReleaseVersion productReleaseVersion, DataFormatVersion dataFormatVersion,
                                           PermissionsFormatVersion permissionsFormatVersion);

      /// <summary>
      /// Async method to create a new model and allocate new ModelGUID.
      /// </summary>      
      [Obsolete("The existing upgrade feature will not use this API")]
      [OperationContract(Name = "CreateModelWithUpgradeSourceId")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAlreadyExistsFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<ModelIdentity> CreateModelAsync(ServiceModelSessionToken sessionToken, string strModelPath,
                                           ProductReleaseVersion productReleaseVersion, DataFormatVersion dataFormatVersion,
                                           PermissionsFormatVersion permissionsFormatVersion,
                                           Guid upgradedFromId);

      /// <summary>
      /// Async method to create a new model and allocate new ModelGUID.
      /// </summary>      
      [OperationContract(Name = "CreateModelWithProperties")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAlreadyExistsFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ProjectNotSupportedFault))]
      Task<ModelIdentity> CreateModelAsync(ServiceModelSessionToken sessionToken, string strModelPath,
                                           ProductReleaseVersion productReleaseVersion, DataFormatVersion dataFormatVersion,
                                           PermissionsFormatVersion permissionsFormatVersion,
                                           ModelProperties properties);
      #endregion // Model Creation

      #region Transaction Safety
      /// <summary>
      /// Request to save changes in the model to local disk.
      /// </summary>      
      [OperationContract(Name = "BeginSave")]
      [FaultContract(typeof(ServiceFault))]      
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelAlreadyExistsFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]      
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<BeginSaveResponseMessage> BeginSaveAsync(SaveRequestMessage message);

      /// <summary>
      /// Request to commit changes on local disk to model in data storage.
      /// </summary>      
      [OperationContract(Name = "CommitSave")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelAlreadyExistsFault))]
      [FaultContract(typeof(ModelNameBreaksConventionFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]      
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<CommitSaveResponseMessage> CommitSaveAsync(CommitSaveRequestMessage message);
      #endregion // Transaction Safety

      #region Data Read
      /// <summary>
      /// Start req to data service for reading model data. Model data will be locked exclusively if
      /// data service starts to read model data from data storage.
      /// </summary>
      [OperationContract(Name = "BeginReadData")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      ModelDataResourceMap BeginReadData(ServiceModelSessionToken serviceModelSessionToken,
                                         ModelVersion requestedVersionFrom,
                                         ModelVersion requestedVersionTo,
                                         out ModelDataAccessToken dataAccessToken,
                                         out bool bPossibleConflictsExist,
                                         ReadDataOption readOption);

      /// <summary>
      /// Start req to data service for reading model data. Model data will be locked exclusively if
      /// data service starts to read model data from data storage.
      /// </summary>
      [OperationContract(Name = "BeginReadDataV2")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<BeginReadDataResponseMessage> BeginReadDataAsync(BeginReadDataRequestMessage beginReadDataRequest);

      /// <summary>
      /// Returns the URI of a model data resource.
      /// </summary>
      [OperationContract(Name = "GetDataURI")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<Uri> GetDataURIAsync(ServiceModelSessionToken serviceModelSessionToken,
                                ModelDataAccessToken dataAccessToken,
                                ModelDataResourceInfo resoureInfo);

      /// <summary>
      /// Returns the URIs of the given model data resources.
      /// </summary>
      [OperationContract(Name = "GetDataURIsList")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<IDictionary<String, Uri>> GetDataURIsListAsync(ServiceModelSessionToken serviceModelSessionToken,
                                                          ModelDataAccessToken dataAccessToken,
                                                          IEnumerable<ModelDataResourceInfo> resoureInfo);

      /// <summary>
      /// Notify model service and model data service that reading data has completed.
      /// </summary>
      [OperationContract(Name = "EndReadData")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task EndReadDataAsync(ServiceModelSessionToken serviceModelSessionToken,
                            ModelDataAccessToken dataAccessToken,
                            Guid clientModelIdToRegister);
      #endregion // Data Read

      #region Sync with Central
      /// <summary>
      /// Recording start sync with central information 
      /// </summary>
      [OperationContract(Name = "StartSyncWithCentral")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]      
      Task StartSyncWithCentralAsync(ServiceModelSessionToken serviceModelSessionToken,
                                     ModelVersion LocalModelVersion);
      #endregion // Sync with Central

      #region Data Write
      /// <summary>
      /// Start signal to data service for writing model data. Model data will be locked exclusively if
      /// data service starts to write model data to data storage.
      /// </summary>
      [OperationContract(Name = "BeginWriteData")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]      
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(NoSingleUserModelSessionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<ModelDataAccessToken> BeginWriteDataAsync(ServiceModelSessionToken serviceModelSessionToken, ModelVersion localBaseInfo, VersionNumber targetVersion);

      /// <summary>
      /// Get write credentials for data writing.
      /// </summary>
      [OperationContract(Name = "GetWriteDataCredentials")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<DataWritingCredentials> GetWriteDataCredentialsAsync(ServiceModelSessionToken serviceModelSessionToken);

      /// <summary>
      /// Check for pre-emptive commit.
      /// </summary>
      [OperationContract(Name = "CheckForPreemptiveCommit")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]      
      [FaultContract(typeof(ModelHasNewVersionFault))]      
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<Boolean> CheckForPreemptiveCommitAsync(ServiceModelSessionToken serviceModelSessionToken,
                                                  ModelDataAccessToken mdaToken);

      /// <summary>
      /// Check for pre-emptive commit and commit write.
      /// </summary>
      [OperationContract(Name = "CommitWrite")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<CommitWriteDataResponseMessage> CommitWriteAsync(CommitWriteDataRequest requestcommitWriteDataRequestMessage);

      /// <summary>
      /// Return a writing data credential that contains access points for the requested resource id.
      /// </summary>
      [OperationContract(Name = "GetDataWritingCredentials")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<DataWritingCredentials> GetDataWritingCredentialsAsync(ServiceModelSessionToken serviceModelSessionToken,
                                                                  ModelDataAccessToken dataAccessToken,
                                                                  ModelDataResourceId resourceId,
                                                                  String resourceName,
                                                                  Int64 resourceSize,
                                                                  ModelDataResourceWriteAction action);

      /// <summary>
      /// Abort the write signal of a corresponding data with a specified resource id.
      /// </summary>
      [OperationContract(Name = "AbortWriteData")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task AbortWriteDataAsync(AbortWriteDataRequestMessage abortWriteDataRequestMessage);

      /// <summary>
      /// Commit the write signal of a corresponding data with a specified resource id.
      /// </summary>
      [OperationContract(Name = "CommitWriteData")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelDataAccessTokenExpiredFault))]
      [FaultContract(typeof(ModelDataAccessTokenInvalidFault))]
      [FaultContract(typeof(ModelHasNewVersionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<CommitWriteDataResponseMessage> CommitWriteDataAsync(CommitWriteDataRequestMessage commitWriteDataRequestMessage);
      #endregion // Data Write

      #region Model Sessions
      /// <summary>
      /// Begins a single user model session. This method can be called by the client component that scans the model and collects usage information. 
      /// This method must be called before the client component accesses the model.
      /// </summary>
      [OperationContract(Name = "BeginSingleUserModelSession")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(OperationNotSupportedFault))]
      Task BeginSingleUserModelSessionAsync(ServiceModelSessionToken serviceModelSessionToken, Guid clientModelId);

      /// <summary>
      /// Ends single user model session.
      /// </summary>
      [OperationContract(Name = "EndSingleUserModelSession")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(OperationNotSupportedFault))]
      Task EndSingleUserModelSessionAsync(ServiceModelSessionToken serviceModelSessionToken, Guid clientModelId);

      /// <summary>
      /// Returns the name of the user that is currently consuming the Single User Model Session. Returns null if there is no one.
      /// </summary> 
      [OperationContract(Name = "CheckSingleUserModelSessionOwner")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(OperationNotSupportedFault))]
      Task<string> CheckSingleUserModelSessionOwnerAsync(ServiceModelSessionToken serviceModelSessionToken);

      /// <summary>
      /// Invalidates the current single user model session (if any) and returns the Windows user name associated with the session. 
      /// This method will release all the DMA tokens currently being held on the specified model.
      /// </summary>
      [OperationContract(Name = "InvalidateSingleUserModelSession")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(OperationNotSupportedFault))]
      Task<string> InvalidateSingleUserModelSessionAsync(ServiceModelSessionToken serviceModelSessionToken);

      /// <summary>   
      /// Checks whether the model represented by the local model version is up to date with the server side model version.
      /// </summary>
      [OperationContract(Name = "IsUpToDate")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<Boolean> IsUpToDateAsync(ServiceModelSessionToken serviceModelSessionToken,
                                    ModelVersion localModelVersion);

      /// <summary>   
      /// Gets the state of the local model version.
      /// </summary>
      [OperationContract(Name = "GetModelState")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessDeniedFault))]
      [FaultContract(typeof(ModelCorruptedFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(ModelMissingFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]      
      Task<ModelState> GetModelStateAsync(ServiceModelSessionToken serviceModelSessionToken, 
                                        ModelVersion localModelVersion);
      #endregion // Model Sessions

      #region Model Configuration
      /// <summary>
      /// Returns configuration for the model and the underlying storage.
      /// </summary>
      [OperationContract(Name = "GetRevitServerStorageConfiguration")]
      [FaultContract(typeof(ServiceFault))]      
      [FaultContract(typeof(UnauthenticatedUserFault))]
      Task<RevitServerStorageConfiguration> GetRevitServerStorageConfigurationAsync(ServiceSessionToken sessionToken);
      #endregion

      #region PermissionsManagement
      /// <summary>
      /// Reads all element and workset permissions changes since last sync.
      /// </summary>
      [OperationContract(Name = "ReadAllPermissionsUpdates_Stream")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]
      Task<ReadAllPermissionsUpdatesResponseMessage> ReadAllPermissionsUpdates_StreamAsync(ReadAllPermissionsUpdatesRequestMessage requestMessage);

      /// <summary>
      /// Request permissions for elements.
      /// </summary>
      [OperationContract(Name = "CheckoutElements")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]
      Task<CheckoutElementsResponseMessage> CheckoutElementsAsync(CheckoutElementsRequestMessage requestMessage);

      /// <summary>
      /// Relinquish permissions of workset, element, projectvariable, provided the user has the right to relinquish the permission.
      /// </summary>
      [OperationContract(Name = "RelinquishPermissions")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(PermissionsKeepOwnershipFailedFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]
      Task<PermissionsUpdatesResponseMessage> RelinquishPermissionsAsync(RelinquishPermissionsRequestMessage requestMessage);

      /// <summary>
      /// Relinquish all permissions except those owned by
      /// the specified family instance ids and users.
      /// </summary>
      [OperationContract(Name = "ForceRelinquishExceptPermissions")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(PermissionsKeepOwnershipFailedFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]
      Task<ForceRelinquishExceptPermissionsResponseMessage> ForceRelinquishExceptPermissionsAsync(ForceRelinquishExceptPermissionsRequestMessage requestMessage);

      /// <summary>
      /// Let user check out any elements that are unowned or owned
      /// by the user. Also let the user relinquish any elements
      /// owned by others.
      /// </summary>
      [OperationContract(Name = "CheckoutAndRelinquishWorksets")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(PermissionsKeepOwnershipFailedFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]
      Task<CheckoutAndRelinquishWorksetsResponseMessage> CheckoutAndRelinquishWorksetsAsync(CheckoutAndRelinquishWorksetsRequestMessage requestMessage);

      /// <summary>
      /// Grants, denies and/or retracts editing requests.
      /// </summary>
      [OperationContract(Name = "GrantDenyRetractEditingRequests")]
      [FaultContract(typeof(ServiceFault))]
      [FaultContract(typeof(ModelAccessContentionFault))]
      [FaultContract(typeof(ModelIncompatibleRollbackFault))]
      [FaultContract(typeof(ModelIncompatibleRelinquishFault))]
      [FaultContract(typeof(ModelIncompatibleSTCWithoutSaveFault))]
      [FaultContract(typeof(PermissionSourceCorruptionFault))]
      [FaultContract(typeof(UnauthorizedResourceFault))]
      [FaultContract(typeof(UnauthenticatedUserFault))]
      [FaultContract(typeof(ModelMissingFault))]      
      Task<GrantDenyRetractEditingRequestsResponseMessage> GrantDenyRetractEditingRequestsAsync(GrantDenyRetractEditingRequestsRequestMessage requestMessage);

      #endregion // Permission Management
   }
   #endregion // Service Contract
}
