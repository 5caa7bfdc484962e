using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The number of a permissions transaction; -1 is invalid.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public struct TransactionId : ISerializableData, IComparable<TransactionId>
    {
        /// <summary>
        /// The Invalid value. Compared as a long, it still sorts below every non-negative id.
        /// </summary>
        public const long invalidId = -1;

        [DataMember(Name = "Id")]
        private long mId;

        public TransactionId(long id)
        {
            mId = id;
        }

        public static TransactionId Invalid => new TransactionId(invalidId);

        /// <summary>
        /// Writes eight bytes, matching ReadInt64 in deserialize. Changing the width on one side
        /// breaks the pairing.
        /// </summary>
        public void serialize(BinaryWriter writer)
        {
            writer.Write(mId);
        }

        public void deserialize(BinaryReader reader)
        {
            mId = reader.ReadInt64();
        }

        public int CompareTo(TransactionId other) => mId.CompareTo(other.mId);

        public override bool Equals(object obj) => obj is TransactionId other && mId == other.mId;

        public override int GetHashCode() => mId.GetHashCode();

        /// <summary>
        /// Invalid prints as "TransactionId-1".
        /// </summary>
        public override string ToString() => "TransactionId" + mId;
    }
}
