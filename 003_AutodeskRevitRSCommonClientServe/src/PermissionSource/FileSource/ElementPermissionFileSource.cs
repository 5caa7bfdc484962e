using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource.Exceptions;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource;

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource
{
    /// <summary>
    /// Element permission store kept in one binary file: a header record with a fixed magic ID, the
    /// records in sorted ID order, then an all-default sentinel record that must end the file.
    /// </summary>
    public class ElementPermissionFileSource : PermissionFileSource, IElementPermissionSource
    {
        /// <summary>
        /// Parsed from hex with base 16; the value wraps into a negative Int32.
        /// </summary>
        internal static readonly int headerMagicNumber = Convert.ToInt32("CEFAEDFE", 16);

        public ElementPermissionFileSource()
            : base()
        {
        }

        public override void openPermissionSource(
            String sourcePath,
            PermissionsFormatVersion formatVersion,
            SourceOption sourceOption,
            bool bReadOnly)
        {
            // Open the file per normal permission source protocols
            base.openPermissionSource(sourcePath, formatVersion, sourceOption, bReadOnly);

            // Make "standard" records to compare to
            ElementPermissionId standardHeaderPermId = new ElementPermissionId(
                        new GUIDValue(),
                        new OriginalElementId(headerMagicNumber));
            // The header and sentinel templates depend on the format version through
            // createPermissionInfo, so they are built only after the base open sets that version.
            mStandardHeaderPermRecord = new PermissionRecord(standardHeaderPermId, createPermissionInfo());
            mStandardSentinelPermRecord = new PermissionRecord(new ElementPermissionId(), createPermissionInfo());
        }

        public override void closePermissionSource()
        {
            // Clearing the loaded state makes the next read reload from disk instead of using
            // stale records.
            mIsDirty = false;
            mHaveLoad = false;
            mPermRecordDict = null;
            base.closePermissionSource();
        }

        public int readAll(ICollection<PermissionRecord> readPermRecords)
        {
            // Returns how many records were added, which is the number of stored IDs and includes
            // records marked deleted.
            checkAccess(true);
            loadFileIntoMemory(false);
            int total = 0;
            foreach (ElementPermissionId id in mPermRecordDict.Keys)
            {
                readPermRecords.Add(new PermissionRecord(id, mPermRecordDict[id]));
                total++;
            }
            return total;
        }

        public void readRecords(
            ICollection<ElementPermissionId> toReadIds,
            ICollection<PermissionRecord> readPermRecords,
            ICollection<PermissionRecord> deletedPermRecords)
        {
            checkAccess(true);
            loadFileIntoMemory(false);
            foreach (ElementPermissionId id in toReadIds)
            {
                if (mPermRecordDict.ContainsKey(id))
                {
                    PermissionRecord permRecord = new PermissionRecord(id, mPermRecordDict[id]);
                    // A record whose grant date is the deleted marker goes to the deleted list
                    // instead of the read list.
                    if (permRecord.PermInfo.GrantDate.Equals(EpisodeId.DeletedFromCentralEpisodeId))
                        deletedPermRecords.Add(permRecord);
                    else
                        readPermRecords.Add(permRecord);
                }
                else if (mFormatVersion == PermissionsFormatVersion.VERSION_2012)
                {
                    // Create a new permission record identifying the element as being deleted
                    PermissionInfo deletedPermInfo = new ElementPermissionInfo(UserId.NoOne, EpisodeId.DeletedFromCentralEpisodeId);
                    // In the 2012 format an ID not in the file counts as deleted and gets a
                    // made-up record with no owner; later formats just skip it.
                    deletedPermRecords.Add(new PermissionRecord(id, deletedPermInfo));
                }
            }
        }

        public void readRecords(WorksetPermissionId worksetPermissionId, ICollection<PermissionRecord> elements)
        {
            throw new NotSupportedException("DataStorage.Permissions.ElementPermissionFileSource.readRecords is not supported by Revit Server 2013 and earlier version.");
        }

        public PermissionRecord readRecord(ElementPermissionId toReadId, out bool bDeleted)
        {
            checkAccess(true);
            loadFileIntoMemory(false);
            bDeleted = false;
            if (mPermRecordDict.ContainsKey(toReadId))
            {
                PermissionRecord permRecord = new PermissionRecord(toReadId, mPermRecordDict[toReadId]);
                bDeleted = permRecord.PermInfo.GrantDate.Equals(EpisodeId.DeletedFromCentralEpisodeId);
                return permRecord;
            }
            // For the 2012 format a missing ID is reported as deleted; later formats return null
            // with bDeleted false.
            if (mFormatVersion == PermissionsFormatVersion.VERSION_2012)
            {
                // Create a new permission record identifying the element as being deleted
                bDeleted = true;
                PermissionInfo deletedPermInfo = new ElementPermissionInfo(UserId.NoOne, EpisodeId.DeletedFromCentralEpisodeId);
                return new PermissionRecord(toReadId, deletedPermInfo);
            }
            return null;
        }

        public void readUpdatedRecords(
            EpisodeId lastCommonEpisodeId,
            ICollection<PermissionRecord> checkedOutElements,
            ICollection<PermissionRecord> updatedElements,
            ICollection<ElementPermissionId> deletedElements)
        {
            // Only the 2012 format is accepted; this check runs before the access check.
            if (mFormatVersion > PermissionsFormatVersion.VERSION_2012)
                throw new NotSupportedException("DataStorage.Permissions.ElementPermissionFileSource.readUpdatedRecords is not supported by Revit Server 2012 and later version.");
            checkAccess(true);
            loadFileIntoMemory(false);
            foreach (ElementPermissionId id in mPermRecordDict.Keys)
            {
                PermissionInfo info = mPermRecordDict[id];
                EpisodeId grantDate = info.GrantDate;

                // The branches are exclusive and checked in order: deleted first, then owned, then
                // changed after the given episode; unowned records with no later valid grant are
                // left out.
                if (grantDate.Equals(EpisodeId.DeletedFromCentralEpisodeId))
                {
                    deletedElements.Add(id);
                }
                else if (!info.Owner.isNoOne() && !info.Owner.isUnassigned())
                {
                    checkedOutElements.Add(new PermissionRecord(id, info));
                }
                else if (grantDate.isValid() && grantDate.CompareTo(lastCommonEpisodeId) > 0)
                {
                    updatedElements.Add(new PermissionRecord(id, info));
                }
            }
        }

        #region Not supported through file, only RevitServer

        public void readRecords(
            TransactionId transactionId,
            ICollection<PermissionRecord> updatedRecords,
            ICollection<PermissionRecord> deletedRecords)
        {
            throw new NotSupportedException();
        }

        #endregion

        public void writeRecords(
            TransactionId transactionId,
            ICollection<PermissionRecord> updatedRecords,
            ICollection<PermissionRecord> addedRecords,
            ICollection<PermissionRecord> deletedRecords)
        {
            // Write the records to a list and use this combined API
            List<PermissionRecord> records = new List<PermissionRecord>();
            // Null or empty collections are skipped; if an ID appears in more than one collection,
            // the last one added wins, deleted records last.
            if (updatedRecords != null && updatedRecords.Count > 0)
                records.AddRange(updatedRecords);
            if (addedRecords != null && addedRecords.Count > 0)
                records.AddRange(addedRecords);
            if (deletedRecords != null && deletedRecords.Count > 0)
                records.AddRange(deletedRecords);
            writeRecords(transactionId, records, false);
        }

        public void writeAllRecords(TransactionId transactionId, ICollection<PermissionRecord> toWritePermRecords)
        {
            writeRecords(transactionId, toWritePermRecords, true);
        }

        /// <summary>
        /// Overwrite mode drops the current contents without reading the file; otherwise the
        /// records are merged into the loaded set. Either way the whole file is written again.
        /// </summary>
        private void writeRecords(TransactionId transactionId, ICollection<PermissionRecord> toWritePermRecords, bool bOverwrite)
        {
            checkAccess(false);
            if (bOverwrite)
            {
                // Reinitialize the memory dictionary
                mPermRecordDict = new SortedDictionary<ElementPermissionId, PermissionInfo>();
            }
            else
            {
                loadFileIntoMemory(false);
            }
            // Update the permission record in memory
            if (toWritePermRecords != null)
            {
                foreach (PermissionRecord permRecord in toWritePermRecords)
                {
                    // Keys and values are cloned so later changes by the caller cannot alter the
                    // stored dictionary or its sort order.
                    ElementPermissionId id = permRecord.PermElementId.Clone() as ElementPermissionId;
                    mPermRecordDict[id] = permRecord.PermInfo.Clone() as PermissionInfo;
                    // Only set when at least one record is written; an empty write to a non-empty
                    // file is skipped by the sync.
                    mIsDirty = true;
                }
            }
            // Write back to the file
            syncMemoryFileToDisk(false);
        }

        #region Private Helper methods

        /// <summary>
        /// Loads at most once per open unless bForce is set. On any failure the dictionary stays
        /// null and the load flag is not set, so the next call tries again.
        /// </summary>
        private void loadFileIntoMemory(bool bForce)
        {
            // Load the file if possible
            if (mHaveLoad && (mPermRecordDict != null) && !bForce)
            {
                return;
            }
            // An empty file gives an empty dictionary, and the load flag stays false, so each call
            // reads the state again.
            mPermRecordDict = new SortedDictionary<ElementPermissionId, PermissionInfo>();
            // If the file is zero-length, we can reasonably assume that we don't want to initialize the file from
            // some externally-provided header record set, hence we just return an empty dictionary
            if (IsEmpty)
            {
                return;
            }
            // Otherwise, we have to read the records from disk, and validate the header/footer, because they're
            // always supposed to be there. The permissions file format always has a magic value at the header,
            // and we also want to stuff a "sentinel" at the end to make sure that we aren't able to read a
            // wacked-out permissions record, or have all of our permission records dropped on the floor because we
            // didn't read them fully. Initialize the file and read.
            mFileStream.Seek(0, SeekOrigin.Begin);
            // The reader is not disposed, since disposing it would close the shared file stream.
            BinaryReader reader = new BinaryReader(mFileStream, sPermissionFileEncoding);

            try
            {
                // Read the first permission record in case we split ID's to make sure we still have the right file
                ElementPermissionId headerId = new ElementPermissionId();
                PermissionInfo headerInfo = createPermissionInfo();
                headerId.deserialize(reader);
                headerInfo.deserialize(reader);
                // Verify the header
                PermissionRecord headerPermRecord = new PermissionRecord(headerId, headerInfo);
                // The header has to match the template for this format version; an old file opened
                // with the wrong version fails here.
                if (!headerPermRecord.Equals(mStandardHeaderPermRecord))
                {
                    throw new PermissionSourceCorruptionException(mFilePath, "bad header magic");
                }
                // Ends only at the sentinel; every other way out is an exception.
                while (true)
                {
                    // Read the next permission ID and info pair
                    ElementPermissionId id = new ElementPermissionId();
                    PermissionInfo info = createPermissionInfo();
                    id.deserialize(reader);
                    info.deserialize(reader);
                    // If one or both are invalid, check if it's the sentinel
                    if ((!id.isValid()) || (!info.isValid()))
                    {
                        PermissionRecord permRecord = new PermissionRecord(id, info);
                        bool bSentinelMatch = permRecord.Equals(mStandardSentinelPermRecord);
                        // The sentinel counts only if it is exactly the last bytes of the file.
                        bool bEofMatch = (reader.BaseStream.Position == reader.BaseStream.Length);
                        // If so, we're done reading the file back in
                        if (bSentinelMatch && bEofMatch)
                        {
                            break;
                        }
                        else if (bSentinelMatch && !bEofMatch)
                        {
                            // If so, but we are not at the end, means the sentinel was jammed in the middle somewhere
                            throw new PermissionSourceCorruptionException(mFilePath, "premature sentinel");
                        }
                        else if (!bSentinelMatch && bEofMatch)
                        {
                            // If not, and we are at the end, means the last element in the file broke off unexpectedly
                            // Assume cut-off by file truncation due to unannounced process termination (e.g, machine crash)
                            throw new PermissionSourceCorruptionException(mFilePath, "missing or corrupt sentinel");
                        }
                        else
                        {
                            // Otherwise, means we read in a bad element ID and corrupt info
                            throw new PermissionSourceCorruptionException(mFilePath, "invalid element permission record");
                        }
                    }
                    // Otherwise, we should add the record and continue reading
                    mPermRecordDict.Add(id, info);
                }
            }
            catch (Exception ex)
            {
                // If at any point during the read we suffered any faults,
                // we reset the memory-loaded file to an empty state.
                // If we suffered a "loading" fault (i.e. corruption), then
                // we should throw a specialized corruption exception that
                // the logic running at a higher level can decide to deal with.
                // Otherwise, we can assume some IO disaster has occurred and all
                // bets are off. Wrap it in a generic IO exception that the higher
                // level code can recover from.
                mPermRecordDict = null;
                // An end-of-stream failure means the file was cut short, so it is reported as
                // corruption; other failures count as IO errors.
                if (ex is PermissionSourceCorruptionException)
                {
                    throw;
                }
                else if (reader.BaseStream.Position >= reader.BaseStream.Length)
                {
                    // We might get an exception EoF ("not enough space") while trying to read beyond the file size,
                    // which is consistent with a corrupted header
                    throw new PermissionSourceCorruptionException(mFilePath, ex.Message);
                }
                else
                {
                    throw new PermissionSourceReadFailedException(mFilePath, ex);
                }
            }
            mHaveLoad = true;
        }

        private void syncMemoryFileToDisk(bool bForceSync)
        {
            // An empty file is always written, so it gets at least its header and sentinel even
            // with no changes.
            if ((!mIsDirty) && (!bForceSync) && (!IsEmpty))
                return; // File contents are unchanged, no need to write anything
            try
            {
                // Overwrite the entire file and make sure it rolls back if something fails
                mFileStream.beginAtomWrite();
                // The file is truncated and written again from the start inside the atomic write;
                // the order must be header, records in sorted order, then sentinel, to match what
                // the loader checks.
                mFileStream.SetLength(0);
                mFileStream.Seek(0, SeekOrigin.Begin);
                // leaveOpen is true so closing the writer does not close the shared file stream.
                using (BinaryWriter writer = new BinaryWriter(mFileStream, sPermissionFileEncoding, true))
                {
                    // Write header magic
                    mStandardHeaderPermRecord.serialize(writer);
                    // Write out each permission record
                    foreach (ElementPermissionId elemPermId in mPermRecordDict.Keys)
                    {
                        elemPermId.serialize(writer);
                        mPermRecordDict[elemPermId].serialize(writer);
                    }
                    mStandardSentinelPermRecord.serialize(writer);
                    writer.Close();
                    // Cleared before endAtomWrite; if that commit fails, the catch below still
                    // drops the memory state.
                    mIsDirty = false;
                }

                mFileStream.endAtomWrite();
            }
            catch (Exception ex)
            {
                // If at any point during the write we suffered any faults,
                // we reset the memory-loaded file to an empty state and
                // assume that the relationship between the state of memory
                // and disk is all screwed up.
                mPermRecordDict = null;
                // Dropping the loaded state makes the next access reload from disk, since memory
                // and disk may no longer agree.
                mHaveLoad = false;
                throw new PermissionSourceWriteFailedException(mFilePath, ex);
            }
        }

        #endregion

        #region Private Helper classes and variables

        private PermissionInfo createPermissionInfo()
        {
            // 2012 files use the base info type; any later version uses the extended type with a
            // different serialized layout.
            if (mFormatVersion == PermissionsFormatVersion.VERSION_2012)
            {
                return new ElementPermissionInfo();
            }
            else
            {
                return new ElementPermissionInfoExt();
            }
        }
        
        private bool mIsDirty = false;
        private bool mHaveLoad = false;
        private SortedDictionary<ElementPermissionId, PermissionInfo> mPermRecordDict = null;
        private PermissionRecord mStandardHeaderPermRecord;
        private PermissionRecord mStandardSentinelPermRecord;

        #endregion
    }
}
