using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A change of permissions: the changed element and workset permission records, the user table
    /// they refer to, the open requests, and the transaction it brings the permissions to.
    /// </summary>
    [DataContract(Name = "PermissionsUpdates", Namespace = ModelConst.mDataContractNamespace)]
    public class PermissionsUpdates : ISerializableData
    {
        /// <summary>
        /// The empty collections and fresh objects give serialize no null to write.
        /// </summary>
        public PermissionsUpdates()
            : this(new List<PermissionRecord>(), new List<PermissionRecord>(), new UserTable(), new RequestsPack(), new PermissionsTransactionId())
        {
        }

        /// <summary>
        /// This overload starts from a fresh transaction id.
        /// </summary>
        public PermissionsUpdates(ICollection<PermissionRecord> changedElementPermissionRecords, ICollection<PermissionRecord> updatedWorksetPermissionRecords,
            UserTable newUserTable, RequestsPack requestsPack)
            : this(changedElementPermissionRecords, updatedWorksetPermissionRecords, newUserTable, requestsPack, new PermissionsTransactionId())
        {
        }

        public PermissionsUpdates(ICollection<PermissionRecord> changedElementPermissionRecords, ICollection<PermissionRecord> updatedWorksetPermissionRecords,
            UserTable newUserTable, RequestsPack requestsPack, PermissionsTransactionId latestPermTransactionId)
        {
            ChangedElementPermissionRecords = changedElementPermissionRecords;
            UpdatedWorksetPermissionRecords = updatedWorksetPermissionRecords;
            NewUserTable = newUserTable;
            RequestsPack = requestsPack;
            LatestPermTransactionId = latestPermTransactionId;
        }

        [DataMember(Name = "ChangedElementPermissionRecords")]
        public ICollection<PermissionRecord> ChangedElementPermissionRecords { get; private set; }

        [DataMember(Name = "UpdatedWorksetPermissionRecords")]
        public ICollection<PermissionRecord> UpdatedWorksetPermissionRecords { get; private set; }

        [DataMember(Name = "NewUserTable")]
        public UserTable NewUserTable { get; private set; }

        [DataMember(Name = "RequestsPack")]
        public RequestsPack RequestsPack { get; private set; }

        [DataMember(Name = "LatestPermTransactionId")]
        public PermissionsTransactionId LatestPermTransactionId { get; private set; }

        /// <summary>
        /// The binary layout is the element records (count, then records), the workset records, the
        /// user table, the requests pack and the transaction id. The deserialize method must read
        /// them in this exact order, and overrides must keep it.
        /// </summary>
        public virtual void serialize(BinaryWriter writer)
        {
            WriteRecords(writer, ChangedElementPermissionRecords);
            WriteRecords(writer, UpdatedWorksetPermissionRecords);
            NewUserTable.serialize(writer);
            RequestsPack.serialize(writer);
            LatestPermTransactionId.serialize(writer);
        }

        /// <summary>
        /// Every member is replaced with new objects, so collections passed to a constructor are
        /// never filled from the stream.
        /// </summary>
        public virtual void deserialize(BinaryReader reader)
        {
            // Records carry no type tag; which list they are read into decides whether element or
            // workset id and info types are created.
            ChangedElementPermissionRecords = ReadRecords(reader, () => new PermissionRecord(new ElementPermissionId(), new ElementPermissionInfoExt()));
            UpdatedWorksetPermissionRecords = ReadRecords(reader, () => new PermissionRecord(new WorksetPermissionId(), new WorksetPermissionInfo()));
            NewUserTable = new UserTable();
            NewUserTable.deserialize(reader);
            RequestsPack = new RequestsPack();
            RequestsPack.deserialize(reader);
            LatestPermTransactionId = new PermissionsTransactionId();
            LatestPermTransactionId.deserialize(reader);
        }

        private static void WriteRecords(BinaryWriter writer, ICollection<PermissionRecord> records)
        {
            // The count is written as a 4-byte little-endian Int32. Two element records and no
            // workset records start with 02 00 00 00, then the two records, then 00 00 00 00.
            writer.Write(records.Count);
            foreach (var record in records)
            {
                record.serialize(writer);
            }
        }

        private static List<PermissionRecord> ReadRecords(BinaryReader reader, global::System.Func<PermissionRecord> create)
        {
            var records = new List<PermissionRecord>();
            // A zero or negative count reads no records and yields an empty list.
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var record = create();
                record.deserialize(reader);
                records.Add(record);
            }
            return records;
        }
    }
}
