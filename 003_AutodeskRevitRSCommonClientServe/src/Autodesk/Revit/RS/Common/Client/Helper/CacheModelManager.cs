/*
 * Keeps a local cache index for one model in two files. The version file starts with a 4-byte base
 * version number, followed by one 24-byte entry per consecutive version: a 16-byte episode GUID
 * and an 8-byte offset into the resource file. The resource file holds one binary-serialized list
 * of resource file names per version. Append overwrites entries from the lowest incoming version
 * onward, RemoveObsolete cuts both files at the first stored GUID that no longer matches, and
 * Clear deletes everything. LatestVersion mirrors the last entry after each call, and any failure
 * in Append or RemoveObsolete falls back to Clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using System.Threading.Tasks;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    internal class CacheModelManager : ICacheModelManager
    {
        private readonly string mVerFilePath;
        private readonly string mResFilePath;
        /// <summary>
        /// Folders in which each cached resource file name is looked up; deleting a version's
        /// resources removes that name from every one of these folders.
        /// </summary>
        private readonly List<string> mCacheModelLocations;

        /// <summary>
        /// Throws for an empty path or an empty location list, then reads the latest version from
        /// any existing version file so LatestVersion is usable right after construction.
        /// </summary>
        public CacheModelManager(string verFilePath,
            string resFilePath,
            IEnumerable<string> cacheModelLocations)
        {
            if (string.IsNullOrEmpty(verFilePath))
            {
                throw new ArgumentNullException("verFilePath");
            }
            if (string.IsNullOrEmpty(resFilePath))
            {
                throw new ArgumentNullException("resFilePath");
            }
            if (cacheModelLocations == null || cacheModelLocations.Count() == 0)
            {
                throw new ArgumentNullException("cacheModelLocations");
            }

            mVerFilePath = verFilePath;
            mResFilePath = resFilePath;
            mCacheModelLocations = new List<string>(cacheModelLocations);
            LatestVersion = ReadLatestVersion();
        }

        /// <summary>
        /// Null when no version file exists, when it cannot be read, or after Clear; otherwise it
        /// is the highest stored version number with the GUID from its entry and an invalid second
        /// GUID.
        /// </summary>
        public ModelVersion LatestVersion { get; private set; }

        /// <summary>
        /// Writes one entry for each version number from the lowest to the highest key of the
        /// incoming map, overwriting stored entries from that lowest version onward and cutting off
        /// whatever followed them in both files. Example: with base 5 and entries 5 to 8 stored, a
        /// map for 7 to 9 keeps 5 and 6, rewrites 7 and 8 and adds 9.
        /// </summary>
        public void Append(ModelDataResourceMap map)
        {
            var newModelVersionResourceMap = CacheModelVersionResourceMap.CreateFrom(map);
            // A null or empty map leaves the cache untouched.
            if (newModelVersionResourceMap == null || newModelVersionResourceMap.Count == 0)
            {
                return;
            }

            try
            {
                BinaryFormatter fmt = new BinaryFormatter();

                using (Stream streamMeta = PACHelper.OpenFileForWriteWithRetry(mVerFilePath))
                {
                    // Both files are opened with exclusive access, and a null stream means every
                    // retry failed; the IOException thrown here ends in Clear.
                    if (streamMeta == null)
                    {
                        throw new IOException(string.Format("Cannot open file {0} for write", mVerFilePath));
                    }

                    using (Stream streamRes = PACHelper.OpenFileForWriteWithRetry(mResFilePath))
                    {
                        if (streamRes == null)
                        {
                            throw new IOException(string.Format("Cannot open file {0} for write", mResFilePath));
                        }

                        // The reader and the writer share the one version stream and its position,
                        // so every read and write below moves the same cursor.
                        using (var br = new BinaryReader(streamMeta))
                        using (var bw = new BinaryWriter(streamMeta))
                        {
                            // load the version number at the beginning.
                            int number = 0;
                            // A zero-length version file gets the lowest incoming version as its
                            // base; otherwise the stored base is kept.
                            if (streamMeta.Position < streamMeta.Length)
                            {
                                number = br.ReadInt32();
                            }
                            else
                            {
                                number = newModelVersionResourceMap.Keys.Min();
                                bw.Write(number);
                            }

                            // Each entry is 16 GUID bytes plus an 8-byte offset, 24 bytes in all.
                            int entryLen = Guid.Empty.ToByteArray().Length + sizeof(long);

                            int minNumber = newModelVersionResourceMap.Keys.Min();
                            int maxNumber = newModelVersionResourceMap.Keys.Max();

                            // This is the byte distance from just after the 4-byte header to the
                            // entry of the lowest incoming version. Example: base 5 and lowest
                            // version 7 give 48, landing at position 52.
                            long i = entryLen * (minNumber - number);
                            if (i > streamMeta.Length)
                            {
                                // should not happen but just to be safe; if we fail to seek, we wipe out everything
                                throw new IndexOutOfRangeException(string.Format("Failed to seek {0} in file of {1} size {2}", i, mVerFilePath, streamMeta.Length));
                            }
                            streamMeta.Seek(i, SeekOrigin.Current);

                            // An existing slot holds the offset where its resource list starts, and
                            // writing resumes there, replacing that list and everything after it.
                            // A slot past the last entry starts at the end of the resource file.
                            long offset = streamRes.Length;
                            if (streamMeta.Position < streamMeta.Length)
                            {
                                // Skip the GUID, read the stored offset, then step back to the
                                // start of the entry so the loop overwrites this same entry.
                                streamMeta.Seek(entryLen - sizeof(long), SeekOrigin.Current);
                                offset = br.ReadInt64();
                                streamMeta.Seek(-entryLen, SeekOrigin.Current);
                            }
                            if (offset > streamRes.Length)
                            {
                                // should not happen but just to be safe; if we fail to seek, we wipe out everything
                                throw new IndexOutOfRangeException(string.Format("Failed to seek {0} in file {1} of size {2}", offset, mResFilePath, streamRes.Length));
                            }
                            streamRes.Seek(offset, SeekOrigin.Begin);

                            for (number = minNumber; number <= maxNumber; number++)
                            {
                                // A number inside the range but absent from the map still gets an
                                // entry, with an empty GUID and no resource list, so the entry
                                // index always equals version minus base.
                                if (!newModelVersionResourceMap.ContainsKey(number))
                                {
                                    bw.Write(Guid.Empty.ToByteArray());
                                    bw.Write(streamRes.Position);
                                    continue;
                                }

                                bw.Write(newModelVersionResourceMap[number].Guid.ToByteArray());
                                // The offset is taken before serializing, so it points at the
                                // start of this version's list.
                                bw.Write(streamRes.Position);
                                fmt.Serialize(streamRes, newModelVersionResourceMap[number].ResourceNames);
                            }

                            // Truncating drops any entries and lists left over from a longer
                            // earlier write.
                            streamRes.SetLength(streamRes.Position);
                            streamMeta.SetLength(streamMeta.Position);

                            bw.Close();
                            br.Close();
                            streamRes.Close();
                            streamMeta.Close();

                            // The latest version is the map's highest entry, built the same way
                            // ReadLatestVersion builds it.
                            LatestVersion = new ModelVersion(
                                new VersionNumber(newModelVersionResourceMap[maxNumber].Number),
                                new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(newModelVersionResourceMap[maxNumber].Guid)), GUIDValue.Invalid));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // delete the meta file to prevent the case where we did not write the exmpected number of bytes in
                // in the file and would start reading from the wrong places.
                Clear();
            }
        }

        /// <summary>
        /// Keeps the stored versions whose GUIDs match the given map and removes, in both files,
        /// the first version that differs and every version after it. It then deletes the resource
        /// files named in the removed lists from all cache locations. Example: base 5 with entries
        /// 5 to 9, and a map for 6 and 7 in which only 6 matches, leaves entries 5 and 6.
        /// </summary>
        public void RemoveObsolete(ModelDataResourceMap map)
        {
            if (!File.Exists(mVerFilePath))
            {
                // nothing to delete; just bail out
                return;
            }

            var toDelete = CacheModelVersionResourceMap.CreateFrom(map);
            if (toDelete == null || toDelete.Count == 0)
            {
                return;
            }

            try
            {
                List<string> obsoletedRevitResourcePaths = null;

                using (Stream streamMeta = PACHelper.OpenFileForWriteWithRetry(mVerFilePath))
                {
                    if (streamMeta == null)
                    {
                        throw new IOException(string.Format("Cannot open file {0} for write", mVerFilePath));
                    }

                    using (Stream streamRes = PACHelper.OpenFileForWriteWithRetry(mResFilePath))
                    {
                        if (streamRes == null)
                        {
                            throw new IOException(string.Format("Cannot open file {0} for write", mResFilePath));
                        }

                        using (var br = new BinaryReader(streamMeta))
                        using (var bw = new BinaryWriter(streamMeta))
                        {
                            // load the version number at the beginning.
                            int number = 0;
                            int guidLen = Guid.Empty.ToByteArray().Length;
                            int entryLen = guidLen + sizeof(long);
                            // The header is handled the same way as in Append; a zero-length file
                            // gets the lowest map version as its base.
                            if (streamMeta.Position < streamMeta.Length)
                            {
                                number = br.ReadInt32();
                            }
                            else
                            {
                                number = toDelete.Keys.Min();
                                bw.Write(number);
                            }

                            int minNumber = toDelete.Keys.Min();

                            long i = entryLen * (minNumber - number);
                            // A map that starts past the stored entries removes nothing, either
                            // through this early return or because the cursor ends at the file
                            // end.
                            if (i > streamMeta.Length)
                            {
                                return;
                            }
                            streamMeta.Seek(i, SeekOrigin.Current);

                            int maxNumber = toDelete.Keys.Max();
                            // Walks forward while entries remain. Numbers that are not in the map
                            // are stepped over unchecked, and a matching GUID moves on to the next
                            // entry.
                            for (number = minNumber; number <= maxNumber && streamMeta.Position < streamMeta.Length; number++)
                            {
                                if (!toDelete.ContainsKey(number))
                                {
                                    streamMeta.Seek(entryLen, SeekOrigin.Current);
                                    continue;
                                }

                                Guid resId = new Guid(br.ReadBytes(guidLen));
                                streamMeta.Seek(sizeof(long), SeekOrigin.Current);
                                // The first mismatch marks where the cached history diverges, and
                                // the loop stops with the cursor on that entry.
                                if (resId != toDelete[number].Guid)
                                {
                                    // reset the current pointer to the beginning of current entry
                                    streamMeta.Seek(-entryLen, SeekOrigin.Current);
                                    break;
                                }
                            }
                            // If the cursor is still inside the file, that entry and all entries
                            // after it are removed. This includes entries above the map's highest
                            // version when every checked GUID matched.
                            if (streamMeta.Position < streamMeta.Length)
                            {
                                // Read this entry's resource offset; every list from there to the
                                // end of the resource file belongs to a removed version.
                                streamMeta.Seek(guidLen, SeekOrigin.Current);
                                long offset = br.ReadInt64();
                                streamMeta.Seek(-entryLen, SeekOrigin.Current);
                                if (offset > streamRes.Length)
                                {
                                    // should not happen but just to be safe; if we fail to seek, we wipe out everything
                                    throw new IndexOutOfRangeException(string.Format("Failed to seek {0} in file {1} of size {2}", offset, mResFilePath, streamRes.Length));
                                }
                                streamRes.Seek(offset, SeekOrigin.Begin);
                                obsoletedRevitResourcePaths = ReadAllResourcePath(streamRes);

                                // Truncation comes after the paths are collected, because the
                                // lists just read are the ones being cut off.
                                streamRes.SetLength(offset);
                                streamMeta.SetLength(streamMeta.Position);
                            }

                            bw.Close();
                            br.Close();
                            streamRes.Close();
                            streamMeta.Close();
                        }
                    }
                }

                // Recomputed after the files are closed, from the entries that remain in the
                // version file.
                LatestVersion = ReadLatestVersion();

                if (obsoletedRevitResourcePaths != null)
                {
                    // Deletions run in parallel, and a file that cannot be deleted is skipped
                    // without failing the call.
                    Parallel.ForEach(obsoletedRevitResourcePaths, (path) =>
                        {
                            try
                            {
                                PACHelper.DeleteFileWithRetry(path);
                            }
                            catch (Exception)
                            {
                            }
                        });
                }
            }
            catch (Exception)
            {
                // delete the meta file to prevent the case where we did not write the exmpected number of bytes in
                // in the file and would start reading from the wrong places.
                Clear();
            }
        }

        /// <summary>
        /// Resets LatestVersion and deletes the version file, every resource file listed in the
        /// resource file under each cache location, and the resource file itself. All failures are
        /// swallowed.
        /// </summary>
        public void Clear()
        {
            LatestVersion = null;

            // delete the meta file
            try
            {
                PACHelper.DeleteFileWithRetry(mVerFilePath);
            }
            catch (Exception) { }

            try
            {
                List<string> resourcePaths = null;
                if (File.Exists(mResFilePath))
                {
                    // The file is opened without sharing; if this open or the read throws, the
                    // outer catch is reached and none of the resource files are deleted.
                    using (Stream streamRes = new FileStream(mResFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        resourcePaths = ReadAllResourcePath(streamRes);
                        streamRes.Close();
                    }
                }

                if (resourcePaths == null)
                {
                    resourcePaths = new List<string>();
                }
                // The resource file itself is deleted along with the files it lists.
                resourcePaths.Add(mResFilePath);
                Parallel.ForEach(resourcePaths, (path) =>
                    {
                        try
                        {
                            PACHelper.DeleteFileWithRetry(path);
                        }
                        catch (Exception)
                        {
                        }
                    });
            }
            catch (Exception) { }            
        }

        /// <summary>
        /// Deserializes one list after another until the end of the stream and joins each name to
        /// each cache location. Example: two names and three locations give six paths.
        /// </summary>
        private List<string> ReadAllResourcePath(Stream streamRes)
        {
            // Loop thru - including the last revit file path from deserialing till stream's end
            BinaryFormatter fmt = new BinaryFormatter();
            // The binder limits which types deserialization will create.
            fmt.Binder = new ResourceNamesBinder();
            List<string> resourcePaths = new List<string>();
            while (streamRes.Position < streamRes.Length)
            {
                List<string> files = fmt.Deserialize(streamRes) as List<string>;
                // A deserialized object that is not a string list is passed over.
                if (files == null)
                {
                    continue;
                }

                foreach (string file in files)
                {
                    foreach (string location in mCacheModelLocations)
                    {
                        resourcePaths.Add(Path.Combine(location, file));
                    }
                }
            }

            return resourcePaths;
        }

        /// <summary>
        /// Returns null when the version file is missing or reading fails; otherwise the version
        /// number is derived from the entry count rather than stored. Example: a 76-byte file with
        /// base 5 holds 3 entries, giving version 7, whose GUID is read at byte 52.
        /// </summary>
        private ModelVersion ReadLatestVersion()
        {
            if (!File.Exists(mVerFilePath))
            {
                return null;
            }

            try
            {
                using (Stream streamMeta = PACHelper.OpenFileForReadWithRetry(mVerFilePath))
                using (var br = new BinaryReader(streamMeta))
                {
                    int guidLen = Guid.Empty.ToByteArray().Length;
                    int entryLen = guidLen + sizeof(long);

                    // the first four byte is the starting version number
                    int startingVersion = br.ReadInt32();

                    // since we only write out if there is a new version number, nonContiguousCount means the total number of versions by not taking into
                    // account the gap due to change number from delete; and it should be same as i.
                    long nonContiguousCount = (streamMeta.Length - streamMeta.Position) / entryLen;

                    // last entry in the file should contain the max version number
                    int maxNum = (int)(startingVersion + nonContiguousCount - 1);
                    // With no entries the seek target is negative, which throws; the catch then
                    // reports null.
                    streamMeta.Seek(sizeof(int) + (nonContiguousCount - 1) * entryLen, SeekOrigin.Begin);
                    Guid id = new Guid(br.ReadBytes(guidLen));

                    br.Close();
                    streamMeta.Close();

                    return new ModelVersion(
                        new VersionNumber(maxNum),
                        new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(id)), GUIDValue.Invalid));
                }
            }
            catch (Exception)
            {
                // failure to read just means the cache is empty
                return null;
            }
        }

        /// <summary>
        /// Resolves the assembly-qualified type name and permits only a string list, a string or a
        /// string array. Any other type, including a name that does not resolve, throws
        /// SerializationException.
        /// </summary>
        private sealed class ResourceNamesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == typeof(List<string>) || type == typeof(string) || type == typeof(string[]))
                {
                    return type;
                }
                throw new SerializationException(string.Format("Unexpected type {0} in resource cache", typeName));
            }
        }
    }
}
