/*
 * Runs an on-demand sync of one cloud model into the local PAC cache and tracks which streams
 * Revit itself requests. Execute checks the login, fetches a map of versions to data resources
 * with retries, and writes that map to the model version file. It then reads each version through
 * the fetcher until the fetcher reports convergence with Revit sync, and finally calls
 * EndReadData. OnNext runs separately on incoming activity events and passes stream ids for the
 * same model to that fetcher, the state both paths share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;
using Autodesk.Revit.Config.Client;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.C4R.PAC.Core
{
    internal class OndemandStrategy : AbstractStrategy
    {
        private IOndemandFetcher ondemandFetcher;
        private string projectGuid;
        private string modelGuid;
        private string majorVersion;
        private string minorVersion;
        private string episodeGuid;
        private string clientModelGuid;
        private string readOption;

        private readonly string region;
        private IExecutionContext _context;

        /// <summary>
        /// Copies the fetcher's identifiers into fields once, so later changes to those fetcher
        /// properties are not seen here; region stays fixed for the object's life.
        /// </summary>
        public OndemandStrategy(IExecutionContext context, IOndemandFetcher ondemandFetcher)
        {
            _context = context;
            this.projectGuid = ondemandFetcher.ProjectGuid;
            this.modelGuid = ondemandFetcher.ModelGuid;
            this.majorVersion = ondemandFetcher.MajorVersion;
            this.minorVersion = ondemandFetcher.MinorVersion;
            this.episodeGuid = ondemandFetcher.EpisodeGuid;
            this.clientModelGuid = ondemandFetcher.ClientModelGuid;
            this.readOption = ondemandFetcher.ReadOption;
            this.region = ondemandFetcher.Region;
            this.ondemandFetcher = ondemandFetcher;
        }

        public override void Execute()
        {
            try
            {
                _context.GetLogger().Info("Begin on-demand strategy.");
                // Without a login nothing is fetched and EndReadData is not called either; the
                // finally block still logs the end.
                if (PacAuth.Instance.IsValidLogin() == false)
                {
                    _context.GetLogger().Warn("No active A360 login at this time; skipping on-demand sync.");
                    return;
                }

                // The cache folder is the root cache path plus the model GUID, and CreateDirectory
                // does nothing if it already exists. Guid.Parse throws on a malformed modelGuid,
                // which lands in the outer catch.
                string cacheLocation = Path.Combine(PacCacheManager.Instance.RootCachePath, modelGuid);
                ModelIdentity modelIdentity = new ModelIdentity(new GUIDValue(Guid.Parse(modelGuid)));
                Directory.CreateDirectory(cacheLocation);
                ModelDataResourceMap dataResourceMap = null;

                // Incremental(2, 2s, 3s) allows two retries, waiting 2 s and then 5 s, and only
                // for exceptions the detection strategy treats as transient. Any other exception,
                // or a third transient failure, escapes to the outer catch and EndReadData is
                // skipped.
                var retryPolicy = new RetryPolicy<TransientServiceErrorDetectionStrategy>(new Incremental(2, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3)));
                retryPolicy.Retrying += (sender, args) =>
                {
                    _context.GetLogger().Error(String.Format("Retry - Count: {0}, Delay: {1}, Exception: {2}", args.CurrentRetryCount, args.Delay, args.LastException));
                };
                retryPolicy.ExecuteAction(() =>
                {
                    dataResourceMap = this.ondemandFetcher.BeginReadData();
                });

                // A null map skips the version file and the read loop, but EndReadData still runs.
                if (dataResourceMap != null)
                {
                    // update model version file
                    UpdateVersionFile(modelIdentity, cacheLocation, dataResourceMap);

                    CacheModelMetadata cacheModelInformation = new CacheModelMetadata(cacheLocation, this.projectGuid, this.modelGuid, this.region, cacheLocation, Maybe.Empty<ControlledLinkInformation>());
                    _context.GetLogger().Info("Begin on-demand sync.");
                    // On-demand: read the data of each version until converged with Revit sync
                    Stack<KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>>> stack = new Stack<KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>>>();
                    // Pushing every entry and then popping reverses the map's enumeration order,
                    // so the last version enumerated is read first.
                    foreach (KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>> outerPair in dataResourceMap)
                    {
                        stack.Push(outerPair);
                    }

                    while (stack.Count > 0)
                    {
                        KeyValuePair<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>> dataResourceMapValue = stack.Pop();
                        // Convergence is checked before each read, so once the fetcher reports it,
                        // the remaining versions are left unread.
                        if (ondemandFetcher.HasConvergedWithRevitSync())
                        {
                            break;
                        }

                        // Each version is read independently; a failure is logged and the loop
                        // goes on to the next one.
                        try
                        {
                            this.ondemandFetcher.ReadData(dataResourceMapValue.Value, cacheModelInformation, dataResourceMapValue.Key.HistoryCheckInfo.LatestEpisodeGuid);
                        }
                        catch (Exception e)
                        {
                            _context.GetLogger().Error("An error occurred downloading stream. Move on to next.", e);
                        }
                    }
                    _context.GetLogger().Info("End on-demand sync.");
                }

                // Kept in its own try so a failure here is logged on its own rather than as a
                // failed sync.
                try
                {
                    this.ondemandFetcher.EndReadData();
                }
                catch (Exception e)
                {
                    _context.GetLogger().Error("An error occurred calling EndReadData.", e);
                }
            }
            catch (Exception e)
            {
                _context.GetLogger().Error("Unable to perform on-demand sync.", e);
            }
            finally
            {
                _context.GetLogger().Info("End on-demand strategy.");
            }
        }

        /// <summary>
        /// Handles activity events; only RequestStream is acted on, and null values and other
        /// activities are ignored.
        /// </summary>
        public override void OnNext(ActivityInfo value)
        {
            if (value == null) return;
            var activity = value.Activity;

            if (activity == Activity.RequestStream)
            {
                try
                {
                    // Expects ActivityContext as at least three '|'-separated fields, e.g.
                    // "x|m1|s1" gives model m1 and stream s1. Fewer fields, or any blank among the
                    // first three, drops the event; field 0 must be non-blank but is not otherwise
                    // used.
                    var values = value.ActivityContext.Split(new char[] { '|' });
                    if (values == null || values.Length < 3)
                        return;

                    if (string.IsNullOrWhiteSpace(values[0].Trim()) || string.IsNullOrWhiteSpace(values[1].Trim()) || string.IsNullOrWhiteSpace(values[2].Trim()))
                        return;

                    string modelGuid = values[1].Trim(); // Model name
                    string streamGuid = values[2].Trim(); // Stream name

                    // Verify we requested this model
                    if (this.modelGuid == modelGuid)
                    {
                        // Streams for a model other than the one this strategy was built for are
                        // ignored.
                        ondemandFetcher.AddStreamDownloadedByRevit(streamGuid);
                    }
                }
                catch (Exception e)
                {
                    _context.GetLogger().Error("Failed to handle 'RequestStream' event from Revit.", e);
                }
            }
        }

        /// <summary>
        /// Updates the model version file with the given data resource map
        /// </summary>
        private void UpdateVersionFile(ModelIdentity modelIdentity, string cacheLocation, ModelDataResourceMap dataResourceMap)
        {
            // Any failure, including one while obtaining the manager, is logged as a warning and
            // does not stop Execute; a null manager skips the write.
            try
            {
                ICacheModelManager cacheModelManager = PACHelper.GetCacheModelManager(cacheLocation, modelIdentity.IdentityGUID.GUID, new List<string>() { cacheLocation });
                if (cacheModelManager != null)
                {
                    // The static versionFileLock serializes Append with every other holder of the
                    // same lock, so concurrent writers of version files do not interleave.
                    lock (PacCacheManager.versionFileLock)
                    {
                        //Writing(update / create) the model version file
                        cacheModelManager.Append(dataResourceMap);
                    }
                }
            }
            catch (Exception e)
            {
                _context.GetLogger().Warn("An error occurred updating model version file.", e);
            }
        }
    }
}
