using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Autodesk.C4R.Model.Common;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Used to create breadcrumb that represents which models should be sent to PAC for this Revit instance.
    /// </summary>
    public class CacheWorker : ICacheWorker
    {        
        /// <summary>
        /// Creates a breadcrumb file, which will be updated by PAC.
        /// This file will hold the most recently touched models (from Revit's Collaboration cache) that are also in PAC's cache.
        /// If no models are currently in PAC's cache, all models found in the Collaboration cache will be listed.
        /// </summary>
        /// <returns>Queue of activities created </returns>
        public Queue<ActivityInfo> CreateBreadcrumb()
        {
            List<ActivityInfo> actListMinimum = new List<ActivityInfo>();

            // get any models that exist in the local (Revit) cache
            List<ActivityInfo> cacheCollaboration = ScanCollaborationCache();
            // With an empty Collaboration cache the PAC cache is never scanned, and an empty queue
            // is returned.
            if (cacheCollaboration.Count > 0)
            {
                // is anything in PAC's cache?
                List<ActivityInfo> cachePac = ScanPacCache();
                if (cachePac.Count > 0)
                {
                    // Sorting and trimming the PAC list first limits which PAC entries can match.
                    // A Collaboration model whose PAC entry was trimmed away is left out of the
                    // breadcrumb.
                    ActivityInfo.SortAndTrimList(ref cachePac);
                    foreach (ActivityInfo actCollab in cacheCollaboration)
                    {
                        // does this cache model exist in PAC's cache? if so, add it to the breadcrumb list
                        foreach (ActivityInfo actPac in cachePac)
                        {
                            // Model GUIDs are compared without regard to case, because the PAC
                            // side comes from folder names and the Collaboration side from file
                            // names, and either may differ in casing.
                            if (actCollab.ModelGuidAsString.Equals(actPac.ModelGuidAsString, StringComparison.InvariantCultureIgnoreCase))
                            {
                                ActivityInfo act = actCollab;
                                // Contains relies on ActivityInfo equality. The same model found
                                // under several SSO users or Revit versions should collapse to one
                                // entry only if that equality ignores the differing fields.
                                if (!actListMinimum.Contains(act))
                                {
                                    actListMinimum.Add(act);
                                }
                                // Each Collaboration cache model is added at most once, on its
                                // first match, so later PAC entries with the same model GUID are
                                // not checked.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // if nothing is cached by PAC, mark all cache models as being available for processing
                    ActivityInfo.SortAndTrimList(ref cacheCollaboration);
                    // This replaces the working list with the sorted and trimmed Collaboration
                    // list, so the breadcrumb gets that trimmed set, not every model found.
                    actListMinimum = cacheCollaboration;
                }
            }

            return CreateFileAndMatchingQueue(actListMinimum);
        }


        #region Private methods and fields

        private List<ActivityInfo> ScanCollaborationCache()
        {
            context.GetLogger().Info("Scanning Collaboration cache.");
            List<ActivityInfo> cacheModels = new List<ActivityInfo>();

            // Only LocalApplicationData is searched. A Collaboration cache kept in roaming or
            // another profile is not found.
            string revitAppDataRoot = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "Revit");
            if (Directory.Exists(revitAppDataRoot))
            {
                // All Revit is found under ApplicationData/Autodesk. There are folders for Revit and RevitAddInsDev. Both have the same File structure, we search eitherways
                // Under this folder, find directories that start with Autodesk/Revit (e.g. Autodesk/Revit2019, or Autodesk/RevitLT2019). Inside that directory, find
                // folders called /CollaborationCache. Under that, you will have folders for each SSO user
                foreach (string revitSubDir in Directory.GetDirectories(revitAppDataRoot))
                {
                    // A failure in one Revit folder is logged and the loop goes on, so one
                    // unreadable version folder does not stop the scan of the others.
                    try
                    {
                        DirectoryInfo revitSubDirAsDirInfo = new DirectoryInfo(revitSubDir);
                        // The name must contain both "Autodesk" and "Revit", in any position and
                        // with case respected. A folder that has only one of them is skipped.
                        if (revitSubDirAsDirInfo.Name.Contains("Autodesk") && revitSubDirAsDirInfo.Name.Contains("Revit"))
                        {
                            var cachePath = System.IO.Path.Combine(revitSubDir, "CollaborationCache");
                            if (Directory.Exists(cachePath))
                            {
                                ScanSsoUsers(cachePath, ref cacheModels);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        context.GetLogger().Error($"Failed to scan folder \"{revitSubDir}\".", e);
                    }
                }
            }

            context.GetLogger().Info($"{cacheModels.Count} model(s) found in Collaboration cache.");

            return cacheModels;
        }

        private List<ActivityInfo> ScanPacCache()
        {
            context.GetLogger().Info("Scanning PAC cache.");
            List<ActivityInfo> cacheModels = new List<ActivityInfo>();

            // If the PAC root is missing the result is an empty list, which CreateBreadcrumb reads
            // as "nothing cached by PAC" and so falls back to all Collaboration models.
            if (Directory.Exists(PacCacheManager.Instance.RootCachePath))
            {
                // whatever folders and files are in the cache are valid
                foreach (string projDir in Directory.GetDirectories(PacCacheManager.Instance.RootCachePath))
                {
                    DirectoryInfo dirinfo = new DirectoryInfo(projDir);
                    // PAC cache folders are named by model GUID only, so the project GUID is
                    // always the empty GUID here. Matching in CreateBreadcrumb therefore uses the
                    // model GUID alone.
                    AddModel(/*cache has no project guid*/Guid.Empty.ToString(), dirinfo.Name, PacUtils.DefaultRegion, (ControlledLinkInformation)null, dirinfo.CreationTimeUtc, ref cacheModels);
                }
            }

            context.GetLogger().Info($"{cacheModels.Count} model(s) found in PAC cache.");
            return cacheModels;
        }

        private void ScanProjects(string ssoUserDir, ref List<ActivityInfo> cacheModels)
        {
            foreach (var projDir in Directory.GetDirectories(ssoUserDir))
            {
                try
                {
                    string projGuid = new DirectoryInfo(projDir).Name;
                    Guid guid;
                    // ignore any directories that aren't project folders
                    if (Guid.TryParse(projGuid, out guid))
                    {
                        // Under the project, there is a folder for each cached rvt (based off its GUID). There is also a .rvt file with that same name
                        // at this folder level. The cache will likely have additional sub-dirs for asset files, but we can ignore everything except .rvt
                        // files while counting.
                        foreach (var rvtFile in Directory.GetFiles(projDir, RVT_FILE_WILDCARD))
                        {
                            string modelGuid = Path.GetFileNameWithoutExtension(rvtFile);
                            // This uses the file's creation time, not its last write, so a model
                            // that is reopened and updated keeps its first caching time.
                            DateTime cacheDate = File.GetCreationTimeUtc(rvtFile);
                            AddModel(projGuid, modelGuid, PacUtils.DefaultRegion, (ControlledLinkInformation)null, cacheDate, ref cacheModels);
                        }
                    }
                }
                catch (Exception e)
                {
                    // if anything fails while trying to examine a cache entry, move on to the next
                    context.GetLogger().Error($"Failed to scan project folder {projDir}", e);
                }
            }
        }

        private void ScanSsoUsers(string collabCacheDir, ref List<ActivityInfo> cacheModels)
        {
            foreach (var ssoUserProjsDir in Directory.GetDirectories(collabCacheDir))
            {
                try
                {
                    // Errors inside ScanProjects are caught per project there. This catch covers
                    // failures when listing the user folder itself.
                    ScanProjects(ssoUserProjsDir, ref cacheModels);
                }
                catch (Exception e)
                {
                    // if anything fails while trying to examine a cache entry, move on to the next
                    context.GetLogger().Error($"Failed to scan SSO user ID folder {ssoUserProjsDir}", e);
                }
            }
        }

        private void AddModel(string projectGuid, string modelGuid, string region, Maybe<ControlledLinkInformation> lineageInfo, DateTime creationTimeUtc, ref List<ActivityInfo> cacheModels)
        {
            // make sure it's a guid
            Guid guid;
            // Folders and files whose names are not GUIDs are dropped quietly, without a log
            // entry.
            if (Guid.TryParse(modelGuid, out guid))
            {
                // The local name context hides the logger field inside this method, so no logging
                // call here can reach the field.
                string context = ActivityInfo.BuildActivityContext(Activity.Touch, projectGuid, modelGuid, region, lineageInfo);
                var info = new ActivityInfo(Activity.Touch, context);
                // The creation time is set after construction, so it is not passed to
                // BuildActivityContext. It matters only through whatever SortAndTrimList does with
                // it.
                info.CacheCreationTimeUtc = creationTimeUtc;
                if (!cacheModels.Contains(info))
                {
                    cacheModels.Add(info);
                }
            }
        }

        /// <summary>
        /// If any models are in the local cache, create a breadcrumb for them.
        /// This method does not do any filtering; it's just creating the file and building a queue from the passed in list.
        /// </summary>
        /// <param name="cacheModels"></param>
        /// <returns>Queue of activities to be sent to PAC</returns>
        private Queue<ActivityInfo> CreateFileAndMatchingQueue(List<ActivityInfo> cacheModels)
        {
            Queue<ActivityInfo> activityQueue = new Queue<ActivityInfo>();

            // if we have models in the cache, mark them as available in the breadcrumb
            if (cacheModels.Count > 0)
            {
                // create breadcrumb with correct format. the models won't be known until pac_gather runs, but the file format has to be defined
                foreach (ActivityInfo act in cacheModels)
                {
                    // The breadcrumb is updated once for each model, before any duplicate check on
                    // the queue, so a duplicate still causes a second UpdateBreadCrumb call.
                    ActivityManager.Instance.UpdateBreadCrumb(act);
                    if (!activityQueue.Contains(act))
                    {
                        activityQueue.Enqueue(act);
                    }
                }
                context.GetLogger().Info("Breadcrumb file created.");
            }
            else
            {
                context.GetLogger().Info($"No models in cache; nothing for PAC to do until a model is touched in Revit.");
            }
            return activityQueue;
        }

        /// <summary>
        /// Each worker gets its own child context, and all logging in this class goes through it.
        /// </summary>
        private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        private static readonly string RVT_FILE_WILDCARD = "*.rvt";
        #endregion
    }

    class LocalLogger : Autodesk.Revit.Config.Client.ILogger
    {
        public void LogMessage(string message)
        {
            ApplicationServices.Context.GetLogger().Info(message);
        }
    }

    public class ControlledLinkInformation
    {
        public string ForgeProjectId
        {
            get;
            set;
        }

        public string VersionUrn { get; set; }
    }
}
