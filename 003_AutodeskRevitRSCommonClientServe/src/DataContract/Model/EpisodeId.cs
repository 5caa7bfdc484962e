/*
 * Wraps an integer episode number that is written to binary as a single Int32 and is compared,
 * hashed and tested for equality by that number alone. invalidId (-1) marks an invalid episode,
 * and deletedId is a separate negative sentinel that isValid still accepts.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public struct EpisodeId : ISerializableData, IComparable<EpisodeId>
    {
        [DataMember(Name = "Id")]
        private int mId;

        public EpisodeId(int id)
        {
            mId = id;
        }

        public static EpisodeId Invalid
        {
            get { return sInvalid; }
        }

        public int asInteger()
        {
            return mId;
        }

        /// <summary>
        /// Any non-negative id is valid, and so is deletedId even though it is negative. For
        /// example, 0 and 5 pass, while -1 and -2 fail.
        /// </summary>
        public bool isValid()
        {
            return (mId >= 0) || (mId == deletedId);
        }

        public override string ToString()
        {
            return "EpisodeId" + mId;
        }

        public static EpisodeId DeletedFromCentralEpisodeId
        {
            get
            {
                return new EpisodeId(deletedId);
            }
        }

        public void serialize(BinaryWriter writer)
        {
            writer.Write(mId);
        }

        public void deserialize(BinaryReader reader)
        {
            mId = reader.ReadInt32();
        }

        /// <summary>
        /// Implemented comparison operator for EpisodeId.
        /// </summary>
        /// <param name="other">Other EpisodeId to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(EpisodeId other)
        {
            // Returns the raw difference, so only its sign carries meaning: ids 3 and 7 give -4,
            // meaning 3 sorts first.
            return mId - other.mId;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EpisodeId)) return false;

            var other = (EpisodeId)obj;
            return mId.Equals(other.mId);
        }

        public override int GetHashCode()
        {
            // The id itself is the hash, matching Equals, which compares only the id.
            return mId;
        }

       
        public const int firstId = 0;
        public const int invalidId = -1;
        public const int deletedId = -8531;

        /// <summary>
        /// The shared invalid value built from invalidId and returned by Invalid. Because this is a
        /// struct, each read hands out a copy.
        /// </summary>
        private static EpisodeId sInvalid = new EpisodeId(invalidId);
    }
}
