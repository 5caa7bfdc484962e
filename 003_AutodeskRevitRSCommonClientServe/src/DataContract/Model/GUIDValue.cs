using System;
using System.Runtime.Serialization;


namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Contains GUID to GUID conversions for several commonly used GUID structures
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public struct GUIDValue : ISerializableData, IComparable<GUIDValue>
    {
        /// <summary>
        /// The length of the guid buffer.
        /// </summary>
        public const int GUIDBufferLength = 16;

        /// <summary>
        /// The member of the label.
        /// </summary>
        private const string mLabel = "GUID";

        /// <summary>
        /// Constructor with GUID parameter.
        /// </summary>
        /// <param name="GUID">The GUID value.</param>
        public GUIDValue(global::System.Guid GUID)
        {
            mGuid = GUID;
        }

        /// <summary>
        /// Constructor with guid string parameter.
        /// </summary>
        /// <param name="guidString">The string to construct new GUID value.</param>
        public GUIDValue(string guidString)
        {
            if (string.IsNullOrWhiteSpace(guidString))
            {
                throw new ArgumentNullException("guidString");
            }

            // The string must begin with the "GUID" label, and the first 4 characters are dropped
            // unchecked. The rest must be in a format that Guid.Parse accepts, or it throws
            // FormatException.
            mGuid = global::System.Guid.Parse(guidString.Remove(0, Label.Length));
        }

        public bool isValid()
        {
            // The empty GUID is the only invalid value, and it is also the default of this struct.
            return mGuid != global::System.Guid.Empty;
        }

        /// <summary>
        /// Gets the static invalid GUIDValue.
        /// </summary>
        public static GUIDValue Invalid
        {
            get { return sInvalid; }
        }

        /// <summary>
        /// Gets a new GUIDValue object.
        /// </summary>
        /// <returns>GUIDValue</returns>
        public static GUIDValue NewGUIDValue()
        {
            return new GUIDValue(global::System.Guid.NewGuid());
        }

        /// <summary>
        /// Converts the GUIDValue to an array of characters.
        /// </summary>
        public override string ToString()
        {
            return Label + mGuid.ToString();
        }

        /// <summary>
        /// Gets the member of GUID.
        /// </summary>
        public global::System.Guid GUID
        {
            get { return mGuid; }
        }

        /// <summary>
        /// Serialize function, used to serialize themselves.
        /// </summary>
        public void serialize(global::System.IO.BinaryWriter writer)
        {
            byte[] bytes = mGuid.ToByteArray();
            // Writes exactly 16 bytes in Guid.ToByteArray order, which is the order deserialize
            // reads back.
            writer.Write(bytes);
        }

        /// <summary>
        /// Deserialize function, used to deserialize themselves.
        /// </summary>
        public void deserialize(global::System.IO.BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(GUIDBufferLength);
            // A short read at the end of the stream returns fewer bytes rather than throwing, so
            // the check turns that into EndOfStreamException.
            if (bytes == null || bytes.Length < GUIDBufferLength)
            {
                throw new global::System.IO.EndOfStreamException();
            }
            mGuid = new global::System.Guid(bytes);
        }


        /// <summary>
        /// Override Equals function, it compares whether the two GUIDValue objects are equal.
        /// </summary>
        /// <param name="obj">The GUIDValue object to be compared.</param>
        /// <returns>Compare the result.</returns>
        public override bool Equals(object obj)
        {
            if (obj is GUIDValue)
            {
                var other = (GUIDValue)obj;
                // The null test is always true for a boxed struct, so only the GUID comparison
                // decides the result.
                return other != null && mGuid.Equals(other.mGuid);
            }

            return false;
        }

        /// <summary>
        /// Override GetHashCode function.
        /// </summary>
        public override int GetHashCode()
        {
            return mGuid.GetHashCode();
        }

        /// <summary>
        /// Implemented comparison operator for GUIDValue.
        /// </summary>
        /// <param name="other">Other GUIDValue to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(GUIDValue other)
        {
            // This compares a struct, which is never null, so the check never returns here.
            if (other == null) return 1;
            byte[] thisGUIDBytes = mGuid.ToByteArray();
            byte[] otherGUIDBytes = other.GUID.ToByteArray();
            // Compares bytes in ToByteArray order, not in Guid.CompareTo order, so the resulting
            // sort can differ from global::System.Guid ordering. The difference of two bytes lies between
            // -255 and 255.
            for (int ii = 0; ii < GUIDBufferLength; ii++)
            {
                if (thisGUIDBytes[ii] != otherGUIDBytes[ii])
                {
                    return thisGUIDBytes[ii] - otherGUIDBytes[ii];
                }
            }

            return 0;
        }

        public static bool operator ==(GUIDValue guidValue1, GUIDValue guidValue2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(guidValue1, guidValue2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)guidValue1 == null) || ((object)guidValue2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            return guidValue1.Equals(guidValue2);
        }

        public static bool operator !=(GUIDValue guidValue1, GUIDValue guidValue2)
        {
            return !(guidValue1 == guidValue2);
        }

        private static string Label
        {
            get { return mLabel; }
        }

        /// <summary>
        /// A GUID member.
        /// </summary>
        [DataMember(Name = "Guid")]
        private global::System.Guid mGuid;

        /// <summary>
        /// The member of invalid GUIDValue.
        /// </summary>
        private static GUIDValue sInvalid = new GUIDValue(global::System.Guid.Empty);
    }
}
