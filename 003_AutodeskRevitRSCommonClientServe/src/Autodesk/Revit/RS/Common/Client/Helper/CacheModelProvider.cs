/*
 * Answers whether a given model version is present in the local cache index by comparing GUIDs.
 * The constructor reads the stored episode GUID for each requested version number from the version
 * file into an in-memory map, once. HasVersion then consults only that map, and any error while
 * reading leaves the map null, so every query answers false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    internal class CacheModelProvider : ICacheModelProvider
    {
        private readonly CacheModelVersionResourceMap mMap;

        /// <summary>
        /// Requires a non-empty path and at least one version number; a null or empty list throws
        /// ArgumentNullException.
        /// </summary>
        public CacheModelProvider(string verFilePath, IEnumerable<int> versionNumbers)
        {
            if (string.IsNullOrEmpty(verFilePath))
            {
                throw new ArgumentNullException("verFilePath");
            }
            if (versionNumbers == null || versionNumbers.Count() == 0)
            {
                throw new ArgumentNullException("versionNumbers");
            }

            try
            {
                mMap = Read(verFilePath, versionNumbers);
            }
            catch (Exception)
            {
                // we can continue with normal procedure without the cache so ignore any failure here.
                mMap = null;
            }
        }

        /// <summary>
        /// True only when the version number was loaded and its stored GUID equals the version's
        /// latest episode GUID; a number stored with a different GUID counts as absent.
        /// </summary>
        public bool HasVersion(ModelVersion version)
        {
            if (mMap != null && mMap.ContainsKey(version.Version.Version))
            {
                return mMap[version.Version.Version].Guid == version.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the file does not exist. Otherwise it returns a map of only those
        /// requested numbers whose entries lie inside the file, each with a null resource list
        /// because only the GUID is needed.
        /// </summary>
        private CacheModelVersionResourceMap Read(string verFilePath, IEnumerable<int> versionNumbers)
        {
            CacheModelVersionResourceMap localMap = null;

            // if the file doesn't exist, just return
            if (!File.Exists(verFilePath))
            {
                return localMap;
            }

            int guidLen = Guid.Empty.ToByteArray().Length;
            int entryLen = guidLen + sizeof(long);
            using (Stream streamMeta = PACHelper.OpenFileForReadWithRetry(verFilePath))
            {
                if (streamMeta == null)
                {
                    throw new IOException(string.Format("Cannot open file {0} for read", verFilePath));
                }
                localMap = new CacheModelVersionResourceMap();

                using (var br = new BinaryReader(streamMeta))
                {
                    // the first four byte is the starting version number
                    int startingVersion = br.ReadInt32();

                    var sortedVersions = new List<int>(versionNumbers);
                    // Sorting lets the loop stop at the first version past the end of the file,
                    // since every later version lies further out.
                    sortedVersions.Sort();

                    foreach (var versionNumber in sortedVersions)
                    {
                        // Entry position is the 4-byte header plus 24 bytes per version after the
                        // base. With base 5, version 7 is at 4 + 2 * 24 = 52.
                        // Versions below the base are not in the file.
                        if (versionNumber < startingVersion) continue;
                        long i = (versionNumber - startingVersion) * entryLen + sizeof(int);
                        if (i + guidLen >= streamMeta.Length)
                        {
                            // reach end of meta file, stop
                            break;
                        }
                        streamMeta.Seek(i, SeekOrigin.Begin);

                        Guid id = new Guid(br.ReadBytes(guidLen));

                        localMap[versionNumber] = new CacheModelVersion
                        {
                            Number = versionNumber,
                            Guid = id,
                            ResourceNames = null
                        };
                    }

                    br.Close();
                    streamMeta.Close();
                }
            }

            return localMap;
        }
    }
}
