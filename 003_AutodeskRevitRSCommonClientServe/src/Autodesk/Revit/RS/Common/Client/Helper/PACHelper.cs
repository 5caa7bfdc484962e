using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    public class PACHelper
    {
        /// <summary>
        /// Uses the older cache location only if that folder already exists; otherwise the cache
        /// goes under the project directory.
        /// </summary>
        public static string GetPACCacheDir(string projectDir, Guid modelGuid)
        {
            // If we are upgrading a project from a old version of Revit the PacCache will be in the old location

            // Get the "end of the root folder" for an older version of Revit
            // This will always be this static string because there was no multi-user support prior to this version
            const string strEndOfOldRoot = "\\Autodesk Revit ";

            string oldCacheDir = "";

            int ixOldRootEnd = projectDir.IndexOf(strEndOfOldRoot);

            if (ixOldRootEnd > -1)
                oldCacheDir = System.IO.Path.Combine(projectDir.Substring(0, ixOldRootEnd), ClientConstants.CentralCacheName, modelGuid.ToString());

            return (oldCacheDir != "" && Directory.Exists(oldCacheDir)) ? oldCacheDir : System.IO.Path.Combine(projectDir, ClientConstants.CentralCacheName, modelGuid.ToString());
        }

        public static ICacheModelManager GetCacheModelManager(string cacheRootPath, Guid modelGuid,
            IEnumerable<string> cacheModelLocations)
        {
            return new CacheModelManager(GetMetaFilePath(cacheRootPath, modelGuid, sVerExtName),
                GetMetaFilePath(cacheRootPath, modelGuid, sResExtName), cacheModelLocations);
        }

        public static ICacheModelProvider GetCacheModelProvider(string cacheRootPath, Guid modelGuid, IEnumerable<ModelVersion> modelVersions)
        {
            return new CacheModelProvider(GetMetaFilePath(cacheRootPath, modelGuid, sVerExtName),
                modelVersions == null ? null : modelVersions.Select(version => version.Version.Version));
        }

        /// <summary>
        /// Makes a fixed number of attempts, sleeping after each failure; a final failure is not
        /// reported. Every attempt first checks whether the file exists.
        /// </summary>
        internal static void DeleteFileWithRetry(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // retry file deletion because sometimes the file can be locked for a little while even though
            // we shouldn't -- this should be an extra level of protection.
            for (int i = 0; i < sRetryLimit; i++)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(sRetryInterval);
                }
            }
        }

        internal static FileStream OpenFileForReadWithRetry(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // open for shared read, that is allow multiple readers as well as deleter at the same time.
            // While the delete will get scheduled automatically until reader is done.
            for (int i = 0; i < sRetryLimit; i++)
            {
                try
                {
                    // OpenOrCreate creates an empty file if none exists, which is why callers
                    // check File.Exists first.
                    return File.Open(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                }
                catch (Exception)
                {
                    Thread.Sleep(sRetryInterval);
                }
            }

            return null;
        }

        internal static FileStream OpenFileForWriteWithRetry(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // exclusively lock writer because we only allow one writer at a time
            for (int i = 0; i < sRetryLimit; i++)
            {
                try
                {
                    // FileShare.None blocks all other openers until this stream is closed; callers
                    // get null if every retry fails.
                    return File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (Exception)
                {
                    Thread.Sleep(sRetryInterval);
                }
            }

            return null;
        }

        private static string GetMetaFilePath(string metaFileFolder, Guid modelGuid, string extName)
        {
            return Path.Combine(metaFileFolder, string.Format("{0}.{1}", modelGuid, extName));
        }

        private static string sVerExtName = "ver";
        private static string sResExtName = "res";
        /// <summary>
        /// 10 attempts spaced 100 ms apart come to roughly one second of waiting in the worst case.
        /// </summary>
        private static int sRetryLimit = 10;
        private static int sRetryInterval = 100; // ms
    }
}
