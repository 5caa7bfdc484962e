/*
 * Pulls new model versions from the model service into a local PAC cache and records how many
 * arrived. FetchStreams is the entry point: it checks the login, resolves a controlled link's tip
 * version, asks BeginReadDataSafely for the versions after the newest cached one, downloads each
 * version's resource files through ReadDataSafelyForOneVersion, appends each good version to the
 * cache manager and then ends the read with EndReadDataAsync. BeginReadDataSafely turns service
 * faults into recovery paths: wiping the cache, a streamed full reread after a rollback, or a
 * streamed retry when the buffered reply is too large. Every service call gets a freshly built
 * session token, and cache appends and obsolete-version removal run under the shared
 * PacCacheManager.versionFileLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using Autodesk.Dorvanex;
using Autodesk.Extensions;
using Autodesk.Dorvanex.Net.Http;
using Autodesk.Dorvanex.Diagnostics;

using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Forge.Model;
using Autodesk.C4R.Client.Forge;

using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Helper;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;


namespace Autodesk.C4R.PAC.Core
{
	/// <summary>
	/// Keeps only the injected context and statistics aggregator; everything about one fetch lives
	/// in locals and parameters passed between the private methods.
	/// </summary>
	public class PollingFetcher : IPollingFetcher
	{
		#region Member variables
		/// <summary>
		/// Passed to DownloadBatch as the parallelism for one version's resource downloads.
		/// </summary>
		private const int NumberOfParallelTasks = 2;

		/// <summary>
		/// User name placed in every session token this class builds.
		/// </summary>
		private const string PacUsername = "PAC";

		private readonly IExecutionContext _context;

		/// <summary>
		/// Receives the count of versions cached after each FetchStreams run that reached the
		/// download loop.
		/// </summary>
		private readonly Polling.EventSources.AdjustableIntervalEventSource.IPollingStatisticsAggregator _pollingStatisticsAggregator;
		#endregion

		#region Constructor
		public PollingFetcher(IExecutionContext context, Polling.EventSources.AdjustableIntervalEventSource.IPollingStatisticsAggregator pollingStatisticsAggregator)
		{
			this._context = context;
			this._pollingStatisticsAggregator = pollingStatisticsAggregator;
		}
		#endregion

		#region Public Method
		/// <summary>
		/// Clears the cache manager and deletes each cache location's directory, with up to 10
		/// tries per delete; reCreateDir is passed straight to DumpDirectory. A failed delete only
		/// suppresses the success log; the loop continues and nothing is reported to the caller.
		/// </summary>
		private void DumpCacheModel(CacheModelMetadata metadata, bool reCreateDir)
		{
			bool isSuccess = true;
			foreach (var cacheLocation in metadata.CacheLocations)
			{
				var cacheModelManager = PACHelper.GetCacheModelManager(metadata.ProjectLocation, Guid.Parse(metadata.ModelGuid), metadata.CacheLocations);
				cacheModelManager.Clear();

				if (!Utils.FileUtils.DumpDirectory(cacheLocation, null, maxTryCount: 10, reCreateDir: reCreateDir))
				{
					isSuccess = false;
				}

			}
			if (isSuccess)
			{
				this._context.GetLogger().Info($"The PAC cache of model {metadata.ModelGuid} has been cleaned up successfully!");
			}
		}

		/// <summary>
		/// Returns true only when at least one version was downloaded and appended. Returns false
		/// before any service call when there is no valid login, and false when the tip version
		/// lookup fails, the read could not start, or the server gave no update token. Each async
		/// call is blocked on, so the calling thread waits for the whole fetch.
		/// </summary>
		public bool FetchStreams(CacheModelMetadata cacheMetadata)
		{
			if (!PacAuth.Instance.IsValidLogin())
			{
				_context.GetLogger().Info("No active A360 login at this time; skipping FetchStreams");
				return false;
			}
			cacheMetadata.LogCacheLocations("FetchStreams");

			ModelIdentity modelIdentity = new ModelIdentity(new GUIDValue(Guid.Parse(cacheMetadata.ModelGuid)));

			ICacheModelManager pacCacheManager = PACHelper.GetCacheModelManager(cacheMetadata.ProjectLocation, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);

			// If PAC has delete the model in cache folder but miss remove model from PacCacheManager._context, 
			// set latestVersion to null so that the whole model can be fetched from scratch after the model becomes readable again
			if (pacCacheManager.LatestVersion == null)
			{
				foreach (var cacheLocation in cacheMetadata.CacheLocations)
				{
					PacCacheManager.Instance.Remove(cacheLocation);
				}
			}

			// Get underlying version urn for controlled link
			Maybe<string> underlyingVersionUrn = (string)null;
			// For a controlled link, the link's version is resolved to its item's tip version URN,
			// which then goes into every session token for this fetch; without a link the Maybe
			// stays empty and tokens carry no version URN.
			if (cacheMetadata.ControlledLinkInformation.HasValue)
			{
				var client = _context.GetForgeClient(cacheMetadata.Region);
				var request = new GetVersionItemRequest
				{
					ProjectId = cacheMetadata.ControlledLinkInformation.Value.ForgeProjectId,
					VersionId = Urn.FromString(cacheMetadata.ControlledLinkInformation.Value.VersionUrn),
				};
				var response = client.GetVersionItemAsync(request).GetAwaiter().GetResult();

				//verify response and store
				if (response.IsSuccessStatusCode)
				{
					underlyingVersionUrn = response.Item.TipVersionUrn.ToString();
				}
				else
				{
					_context.GetLogger().Warn($"Unable to get tip version. Status Code: {response.StatusCode} aborting");
					return false;
				}
			}

			int versionCountInPacCache = 0;
			ModelDataAccessToken accessToken = null;
			var readData = BeginReadDataSafely(pacCacheManager, modelIdentity, cacheMetadata, underlyingVersionUrn, out accessToken);
			// A null map and the no-update token both end the fetch here without an EndReadData
			// call; HandleModelRollback returns null after ending its own read, and the
			// cache-wiping fault paths leave the token null.
			bool hasUpdateToken = accessToken != null && accessToken.AccessGuid != ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid;
			if (readData == null || !hasUpdateToken)
			{
				return false;
			}
			_context.GetLogger().Info(new Dictionary<string, object>
			{
				{ "ExpectedVersionCount", readData.Values.Count },
				{ "ModelGuid", cacheMetadata.ModelGuid },
			});

			// Versions are taken in the map's order; the loop stops at the first version whose
			// files fail, so no later entry of this read is appended after it.
			foreach (KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>> versionDataEntry in readData)
			{
				if (ReadDataSafelyForOneVersion(versionDataEntry.Value, cacheMetadata, modelIdentity,
												accessToken, versionDataEntry.Key.HistoryCheckInfo.LatestEpisodeGuid, underlyingVersionUrn))
				{
					var versionMap = new ModelDataResourceMap();
					versionMap.Add(versionDataEntry.Key, versionDataEntry.Value);
					// The shared lock keeps this Append from running at the same time as other
					// holders of versionFileLock, such as RemoveObsolete in HandleModelRollback.
					lock (PacCacheManager.versionFileLock)
					{
						//Append version update data received to the cacheModelManager
						pacCacheManager.Append(versionMap);
					}
					versionCountInPacCache++;
				}
				else
				{
					_context.GetLogger().Warn($"Failed to read data for {versionDataEntry.Key}");
					break;
				}
			}

			//End the ReadData operation
			EndReadDataAsync(cacheMetadata, modelIdentity, accessToken, underlyingVersionUrn).ConfigureAwait(false).GetAwaiter().GetResult();

			// Update the PAC metric statistics with the version count that we got
			_pollingStatisticsAggregator.UpdateModelSwcStatistics(new Guid(cacheMetadata.ModelGuid), versionCountInPacCache, DateTime.Now);

			_context.GetLogger().Info(new Dictionary<string, object>
			{
				{ "ActualVersionCount", versionCountInPacCache },
				{ "ModelGuid", cacheMetadata.ModelGuid },
			});

			// For example, a read returning three versions whose second fails appends one version,
			// logs an actual count of 1 and returns true.
			return versionCountInPacCache > 0;
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Rereads the whole model, from PacFirstModelVer to the maximum version, over a streamed
		/// proxy, and uses the result only to drop cached versions that the server no longer lists.
		/// It ends the read itself in the finally block and returns null, so FetchStreams appends
		/// nothing in this run.
		/// </summary>
		private ModelDataResourceMap HandleModelRollback(ModelIdentity modelIdentity,
														 CacheModelMetadata cacheMetadata,
														 Maybe<string> underlyingVersionUrn,
														 out ModelDataAccessToken accessToken)
		{
			_context.GetLogger().Info("PAC is switching to streamed proxy to download all resources.");
			using (var serviceProxy = PacUtils.BuildStreamedClientProxy(cacheMetadata.Region))
			{
				ModelDataResourceMap readDataResult = new ModelDataResourceMap();
				string projectGuid = cacheMetadata.ProjectGuid;

				ServiceModelSessionToken sessionToken =
					new ServiceModelSessionToken(modelIdentity, PacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, projectGuid);
				if (underlyingVersionUrn.HasValue)
				{
					sessionToken.ModelVersionUrn = underlyingVersionUrn.Value;
				}
				_context.GetLogger().Info("Calling BeginReadData");
				_context.GetLogger().Info(new Dictionary<string, object>
				{
					{ "ModelGuid", modelIdentity.IdentityGUID.GUID },
					{ "OperationGuid", sessionToken.OperationGUID },
				});

				// Cleared before the call so that, if BeginReadDataAsync throws, the finally block
				// passes null and EndReadDataAsync returns without calling the service.
				accessToken = null;
				BeginReadDataRequestMessage request =
					new BeginReadDataRequestMessage()
					{
						SessionToken = sessionToken,
						RequestedVersionFrom = PacFirstModelVer,
						RequestedVersionTo = ModelVersion.MaxModelVersion,
						ReadOption = ReadDataOption.AllResources
					};
				try
				{
					BeginReadDataResponseMessage readDataMessage = serviceProxy.Proxy.BeginReadDataAsync(request).GetAwaiter().GetResult();
					readDataResult = readDataMessage.ModelDataResourceMap;
					accessToken = readDataMessage.DataAccessToken;

					var cacheModelManager = PACHelper.GetCacheModelManager(cacheMetadata.ProjectLocation, modelIdentity.IdentityGUID.GUID, cacheMetadata.CacheLocations);
					lock (PacCacheManager.versionFileLock)
					{
						// Removal runs under the same lock FetchStreams uses for Append, so the
						// two cannot interleave.
						cacheModelManager.RemoveObsolete(readDataResult);
					}
				}
				catch (Exception ex)
				{
					_context.GetLogger().Error(ex);
				}
				finally
				{
					try
					{
						// Errors from ending the read are logged as warnings, so nothing thrown
						// here leaves the finally block.
						EndReadDataAsync(cacheMetadata, modelIdentity, accessToken, underlyingVersionUrn, serviceProxy).ConfigureAwait(false).GetAwaiter().GetResult();
					}
					catch (Exception ex)
					{
						_context.GetLogger().Warn(ex);
					}

					_context.GetLogger().Info("PAC finished downloading all resources from server.");
				}
				return null;
			}
		}

		/// <summary>
		/// Repeats the same fromVer to toVer read over a streamed proxy. On success the map and
		/// access token go back to FetchStreams, which downloads the versions and later ends the
		/// read over a new buffered proxy; on failure the read is ended here and the empty map is
		/// returned, with accessToken still null unless BeginReadData set it before throwing.
		/// </summary>
		private ModelDataResourceMap HandleQuotaExceeded(CacheModelMetadata cacheMetadata,
			ModelIdentity modelIdentity,
			ModelVersion fromVer,
			ModelVersion toVer,
			Maybe<string> underlyingVersionUrn,
			out ModelDataAccessToken accessToken)
		{
			_context.GetLogger().Info("PAC is switching to streamed proxy to download version.");

			using (var serviceProxy = PacUtils.BuildStreamedClientProxy(cacheMetadata.Region))
			{
				accessToken = null;
				ModelDataResourceMap readDataResult = new ModelDataResourceMap();
				string projectGuid = cacheMetadata.ProjectGuid;

				ServiceModelSessionToken sessionToken =
					new ServiceModelSessionToken(modelIdentity, PacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, projectGuid);
				if (underlyingVersionUrn.HasValue)
				{
					sessionToken.ModelVersionUrn = underlyingVersionUrn.Value;
				}
				try
				{
					readDataResult = BeginReadData(serviceProxy, fromVer, toVer, sessionToken, out accessToken);
					_context.GetLogger().Info("PAC finished downloading resources from server.");
				}
				catch (Exception ex)
				{
					_context.GetLogger().Error(ex);
					EndReadDataAsync(cacheMetadata, modelIdentity, accessToken, underlyingVersionUrn, serviceProxy).ConfigureAwait(false).GetAwaiter().GetResult();
				}
				return readDataResult;
			}
		}

		/// <summary>
		/// Shared by the buffered and streamed paths; it catches nothing, so service faults reach
		/// the caller's handlers.
		/// </summary>
		private ModelDataResourceMap BeginReadData(IClientProxy<IModelService> clientProxy,
				ModelVersion fromVer,
				ModelVersion toVer,
				ServiceModelSessionToken sessionToken,
				out ModelDataAccessToken accessToken)
		{
			_context.GetLogger().Info("Calling BeginReadData");
			_context.GetLogger().Info(new Dictionary<string, object>
			{
				{ "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID },
				{ "OperationGuid", sessionToken.OperationGUID },
			});
			BeginReadDataRequestMessage request =
				new BeginReadDataRequestMessage()
				{
					SessionToken = sessionToken,
					RequestedVersionFrom = fromVer,
					RequestedVersionTo = toVer,
					ReadOption = ReadDataOption.AllResources
				};
			BeginReadDataResponseMessage readDataResponseMessage = clientProxy.Proxy.BeginReadDataAsync(request).GetAwaiter().GetResult();
			ModelDataResourceMap readDataResult = readDataResponseMessage.ModelDataResourceMap;
			accessToken = readDataResponseMessage.DataAccessToken;
			_context.GetLogger().Info("Finished BeginReadData");
			_context.GetLogger().Info(new Dictionary<string, object>
			{
				{ "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID },
				{ "OperationGuid", sessionToken.OperationGUID },
			});
			return readDataResult;
		}

		/// <summary>
		/// Ends a read opened with an update token; a null or no-update token returns at once. When
		/// no proxy is passed, a buffered one is built and disposed here, while a passed proxy
		/// stays owned by the caller. Failures inside the try are logged and swallowed, so callers
		/// blocking on the task do not see them.
		/// </summary>
		private async Task EndReadDataAsync(CacheModelMetadata cacheMetadata,
											ModelIdentity modelIdentity,
											ModelDataAccessToken accessToken,
											Maybe<string> underlyingVersionUrn,
											IClientProxy<IModelService> clientProxy = null)
		{
			if (accessToken == null || accessToken.AccessGuid == ModelDataAccessToken.ModelDataAccessNoUpdateToken.AccessGuid) return;

			try
			{
				string projectGuid = cacheMetadata.ProjectGuid;

				// A new operation GUID is generated here, so the end call carries a different
				// operation id from the begin call.
				var sessionToken =
					new ServiceModelSessionToken(modelIdentity, PacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, projectGuid);

				if (underlyingVersionUrn.HasValue)
				{
					sessionToken.ModelVersionUrn = underlyingVersionUrn.Value;
				}
				_context.GetLogger().Info("Calling EndReadData");
				_context.GetLogger().Info(new Dictionary<string, object>
				{
					{ "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID },
					{ "OperationGuid", sessionToken.OperationGUID },
				});
				if (clientProxy == null)
				{
					using (clientProxy = PacUtils.BuildBufferedClientProxy(cacheMetadata.Region))
					{
						await clientProxy.Proxy.EndReadDataAsync(sessionToken, accessToken, Guid.Empty).ConfigureAwait(false);
					}
				}
				else
				{
					await clientProxy.Proxy.EndReadDataAsync(sessionToken, accessToken, Guid.Empty).ConfigureAwait(false);
				}
				_context.GetLogger().Info("Finished EndReadData");
				_context.GetLogger().Info(new Dictionary<string, object>
				{
					{ "ModelGuid", sessionToken.ModelIdentity.IdentityGUID.GUID },
					{ "OperationGuid", sessionToken.OperationGUID },
				});
			}
			catch (Exception ex)
			{
				_context.GetLogger().Error(ex);
			}
		}

		/// <summary>
		/// Fixed client model id placed in the history check info of every version this class
		/// requests.
		/// </summary>
		private static GUIDValue PreIntroductionClientModelId = new GUIDValue(new Guid("2E8B291A-064B-473F-81C8-8DACD671E8AD"));

		/// <summary>
		/// Starting version used when the cache holds no version and for the full reread after a
		/// rollback.
		/// </summary>
		private static ModelVersion PacFirstModelVer = new ModelVersion(new VersionNumber(-1), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, PreIntroductionClientModelId));

		/// <summary>
		/// Opens a read of the versions after the newest cached one over a buffered proxy and turns
		/// service faults into cache actions. Unauthorized and missing-model faults wipe the cache
		/// and return the empty map with a null token; a rollback fault hands over to
		/// HandleModelRollback; a quota fault retries the same range streamed; any other error is
		/// logged and also yields the empty map.
		/// </summary>
		private ModelDataResourceMap BeginReadDataSafely(ICacheModelManager pacCacheManager,
														ModelIdentity modelIdentity,
														CacheModelMetadata cacheMetadata,
														Maybe<string> underlyingVersionUrn,
														out ModelDataAccessToken accessToken)
		{
			string projectGuid = cacheMetadata.ProjectGuid;
			string region = cacheMetadata.Region;

			using (var serviceProxy = PacUtils.BuildBufferedClientProxy(region))
			{
				ServiceModelSessionToken sessionToken =
					new ServiceModelSessionToken(modelIdentity, PacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, projectGuid);
				if (underlyingVersionUrn.HasValue)
				{
					sessionToken.ModelVersionUrn = underlyingVersionUrn.Value;
				}
				ModelDataResourceMap readDataResult = new ModelDataResourceMap();

				ModelVersion fromVer = PacFirstModelVer;
				// The range starts at the newest cached version number with its latest episode
				// GUID. For example, with version 5 cached and a RevisionFetchLimit of 20 the
				// request covers 5 to 25; with nothing cached it runs from -1 to 19.
				if (pacCacheManager.LatestVersion != null)
				{
					var verNum = pacCacheManager.LatestVersion.Version.Version;
					var episodeGuid = pacCacheManager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid;
					fromVer = new ModelVersion(new VersionNumber(verNum), new ModelHistoryCheckInfo(episodeGuid, PreIntroductionClientModelId));
				}
				// Notice: specifying a huge range in the following line of code will not affect the actual number of versions returned below, because the server side is supposed to cap the number of versions returned.
				ModelVersion toVer = new ModelVersion(new VersionNumber(fromVer.Version.Version + PacCacheManager.Instance.RevisionFetchLimit), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, PreIntroductionClientModelId));

				// Reset first so the catch branches that call no handler leave the caller a null
				// token.
				accessToken = null;
				try
				{
					readDataResult = BeginReadData(serviceProxy, fromVer, toVer, sessionToken, out accessToken);
				}
				catch (FaultException<UnauthorizedResourceFault>)
				{
					_context.GetLogger().Info($"User {sessionToken.SSO_UserName} is not authorized to access the model {cacheMetadata.ModelGuid}");

					// The cache is emptied without recreating directories; the empty map and null
					// token then make FetchStreams return false.
					DumpCacheModel(cacheMetadata, false);
				}
				catch (FaultException<ModelMissingFault>)
				{
					_context.GetLogger().Info($"Model {cacheMetadata.ModelGuid} was deleted! Start cleaning up PAC cache of this model.");

					DumpCacheModel(cacheMetadata, false);
				}
				catch (FaultException<ModelIncompatibleRollbackFault>)
				{
					_context.GetLogger().Info($"Model {cacheMetadata.ModelGuid} was rolled back! Start cleaning up PAC cache of the rolled-back versions.");

					readDataResult = HandleModelRollback(modelIdentity, cacheMetadata, underlyingVersionUrn, out accessToken);
				}
				// The WCF client of net10 reports the quota as the inner exception of a CommunicationException.
				catch (CommunicationException quota) when (quota.InnerException is QuotaExceededException)
				{
					// The log names the controlled link's tip URN when there is one, otherwise the
					// requested upper version.
					var toVersionUrn = underlyingVersionUrn.Or(toVer.ToString());
					_context.GetLogger().Info($"QuotaExceededException happened when calling BeginReadData API to download resources from version {fromVer} to {toVersionUrn}");
					readDataResult = HandleQuotaExceeded(cacheMetadata, modelIdentity, fromVer, toVer, underlyingVersionUrn, out accessToken);
				}
				catch (Exception ex)
				{
					_context.GetLogger().Error(ex);
				}
				return readDataResult;
			}
		}

		/// <summary>
		/// Downloads all the resource data blobs for a specific version. Returns true if all the resource data blobs could be retrieved.
		/// </summary>
		internal bool ReadDataSafelyForOneVersion(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
													CacheModelMetadata cacheMetadata,
													ModelIdentity modelIdentity,
													ModelDataAccessToken accessToken,
													EpisodeGuid episodeGuid,
													Maybe<string> underlyingVersionUrn)
		{
			// A null token, or a null or empty list, counts as success because there is nothing to
			// fetch.
			bool readSingleVersionDataSuccessful = true;

			if (accessToken == null ||
				resourceList == null ||
				resourceList.Count <= 0)
			{
				return readSingleVersionDataSuccessful;
			}

			var resourcesToDownload = new List<ResourceDownload.ResourceToDownload>();
			var resourceResults = new ConcurrentDictionary<ModelDataResourceInfo, PacStatusCode>();

			// The helper receives every resource of the version, including ones skipped below as
			// already present.
			ResourceDownload.ResourceDownloadHelper helper = new ResourceDownload.ResourceDownloadHelper(resourceList.Select(r => r.Key).ToList(), accessToken, _context);

			foreach (var kvp in resourceList)
			{
				try
				{
					string resourceFileName = kvp.Key.ResourceFileName;

					var locationsThatNeedResourceFile = cacheMetadata.GetCacheModelResourceLocations(resourceFileName);

					var sessionToken = new ServiceModelSessionToken(modelIdentity, PacUsername, PacAuth.Instance.OxygenUserId, PacAuth.Instance.OxygenAccessToken, Environment.MachineName, Guid.NewGuid().ToString(), null, null, cacheMetadata.ProjectGuid);
					if (underlyingVersionUrn.HasValue)
					{
						sessionToken.ModelVersionUrn = underlyingVersionUrn.Value;
					}
					sessionToken.ModelLocation = new Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelLocation(string.Empty, string.Empty, ModelLocationType.Temporary, cacheMetadata.Region);

					// Each resource is first marked OK, but only FETCH_SUCCESS passes the final
					// check, so a queued resource counts only if DownloadBatch sets that code for
					// it.
					resourceResults.TryAdd(kvp.Key, PacStatusCode.OK);

					//check if the file is already present in the episode folder
					var resourceFile = new System.IO.DirectoryInfo(locationsThatNeedResourceFile[0]);
					// Only the first cache location is checked: the same file name inside an
					// episode-GUID folder next to it, so a location a\b\r1 is looked up as
					// a\b\<episode guid>\r1. An empty location list throws here and is caught
					// below.
					var episodeFile = System.IO.Path.Combine(resourceFile.Parent.FullName, episodeGuid.GUIDValue.GUID.ToString(), resourceFile.Name);
					if (!System.IO.File.Exists(episodeFile))
					{
						//add it to the list of items to download
						resourcesToDownload.Add(new ResourceDownload.ResourceToDownload()
						{
							EpisodeGuid = episodeGuid,
							LocationsThatNeedFile = locationsThatNeedResourceFile,
							ResourceInfo = kvp.Key,
							SessionToken = sessionToken
						});
					}
					else
					{
						resourceResults[kvp.Key] = PacStatusCode.FETCH_SUCCESS;
						_context.GetLogger().Info($"Resource {episodeFile} already exists. Skip download.");
					}
				}
				catch (Exception ex)
				{
					// Any error while building the list stops it and marks the version failed, but
					// DownloadBatch below still runs for the resources already queued.
					_context.GetLogger().Error(ex);

					readSingleVersionDataSuccessful = false;
					break;
				}
			}

			try
			{
				helper.DownloadBatch(resourcesToDownload, resourceResults, NumberOfParallelTasks);
			}
			catch (Exception ex)
			{
				_context.GetLogger().Error(ex);
				readSingleVersionDataSuccessful = false;
			}
			// Every key is read by indexer here; all are present whenever this block runs, because
			// a failure before some resource's TryAdd would have set the flag to false.
			if (readSingleVersionDataSuccessful)
			{
				foreach (var kvp in resourceList)
				{
					if (resourceResults[kvp.Key] != PacStatusCode.FETCH_SUCCESS)
					{
						readSingleVersionDataSuccessful = false;
						break;
					}
				}
			}

			return readSingleVersionDataSuccessful;
		}
		#endregion
	}
}
