using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A point in time as a tick count.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public struct TimeStamp : ISerializableData, IComparable<TimeStamp>
    {
        [DataMember(Name = "Ticks")]
        private long mTicks;

        public TimeStamp(long ticks)
        {
            mTicks = ticks;
        }

        /// <summary>
        /// Writes the tick count as eight little-endian bytes. deserialize must read the same eight
        /// bytes back, in the same order.
        /// </summary>
        public void serialize(BinaryWriter writer)
        {
            writer.Write(mTicks);
        }

        public void deserialize(BinaryReader reader)
        {
            mTicks = reader.ReadInt64();
        }

        public int CompareTo(TimeStamp other) => mTicks.CompareTo(other.mTicks);

        public override bool Equals(object obj) => obj is TimeStamp other && mTicks == other.mTicks;

        public override int GetHashCode() => mTicks.GetHashCode();

        /// <summary>
        /// There is no separator between the prefix and the number, so 42 prints as "TimeStamp42".
        /// </summary>
        public override string ToString() => "TimeStamp" + mTicks;
    }
}
