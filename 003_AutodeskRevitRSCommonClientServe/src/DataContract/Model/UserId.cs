using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A user's index in the <see cref="UserTable"/>; negative values mark no owner.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public struct UserId : ISerializableData, IComparable<UserId>
    {
        public const short unassignedId = -1;
        public const short noOneId = -2;

        [DataMember(Name = "Id")]
        private short mId;

        public UserId(short id)
        {
            mId = id;
        }

        /// <summary>
        /// No user has been given the permission yet.
        /// </summary>
        public static UserId Unassigned => new UserId(unassignedId);

        /// <summary>
        /// The permission is held by no one.
        /// </summary>
        public static UserId NoOne => new UserId(noOneId);

        public short asShort() => mId;

        public bool isValid() => mId >= 0;

        public bool isNoOne() => mId == noOneId;

        public bool isUnassigned() => mId == unassignedId;

        public void serialize(BinaryWriter writer)
        {
            writer.Write(mId);
        }

        public void deserialize(BinaryReader reader)
        {
            mId = reader.ReadInt16();
        }

        public int CompareTo(UserId other) => mId.CompareTo(other.mId);

        public override bool Equals(object obj) => obj is UserId other && mId == other.mId;

        public override int GetHashCode() => mId;

        public override string ToString() => "UserId" + mId;
    }
}
