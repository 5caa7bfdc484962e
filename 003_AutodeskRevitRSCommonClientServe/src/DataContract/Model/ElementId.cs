using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Represents a unique identification value for elements in a Revit Model.
    /// </summary>
    [DataContract(Name = "ElementId", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ElementId : ISerializableData, global::System.IComparable<ElementId>, global::System.ICloneable
    {
        /// <summary>
        /// The unique identification value.
        /// </summary>
        [DataMember(Name = "Id")] private int mId;

        ///<summary>
        /// The invalid ElementId value.
        /// </summary>
        private static ElementId sInvalid = new ElementId(invalidId);

        ///<summary>
        /// The value used for an invalid element ID.
        /// </summary>
        public const int invalidId = -1;

        ///<summary>
        /// The value used for a valid element ID.
        /// </summary>
        public const int firstId = 0;

        /// <summary>
        /// Constructs an invalid ElementId.
        /// </summary>
        public ElementId() : this(invalidId)
        {
        }

        /// <summary>
        /// Constructs an ElementId from id.
        /// </summary>
        /// <param name="id">The unique identification value.</param>
        public ElementId(int id)
        {
            // Any integer is accepted; values below zero count as invalid.
            mId = id;
        }

        /// <summary>
        /// Constructs a new ElementId from an existing one.
        /// </summary>
        /// <param name="elemId">The existing ElementId.</param>
        public ElementId(ElementId elemId) : this(elemId.mId)
        {
        }

        /// <summary>
        /// Returns an invalid element id.
        /// </summary>
        public static ElementId Invalid { get { return sInvalid; } }

        /// <summary>
        /// Returns the unique identification value.
        /// </summary>
        /// <returns>The unique identification value of this ElementId.</returns>
        public int asInteger()
        {
            // Returns the raw value, which is -1 for an invalid id.
            return mId;
        }

        /// <summary>
        /// Whether the ElementId is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool isValid()
        {
            // Zero is the first valid id; any negative value, not only -1, counts as invalid.
            return mId >= firstId;
        }

        /// <summary>
        /// Returns the string form of the ElementId.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The id follows the word with no space, e.g. 42 prints as ElementId42.
            return "ElementId" + mId;
        }

        #region ISerializableData Members
        /// <summary>
        /// Serializes this object using a binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void serialize(global::System.IO.BinaryWriter writer)
        {
            // Writes exactly four bytes; deserialize must read back the same Int32.
            writer.Write(mId);
        }

        /// <summary>
        /// Deserializes this object using a binary reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void deserialize(global::System.IO.BinaryReader reader)
        {
            // Overwrites the value in place, which is why the shared Invalid instance must never
            // be deserialized into.
            mId = reader.ReadInt32();
        }
        #endregion
        #region IComparable

        /// <summary>
        /// Whether this ElementId is equal to another object.
        /// </summary>
        /// <param name="obj">The object to compare to this ElementId.</param>
        /// <returns>False if not a valid ElementId object.</returns>
        public override bool Equals(object obj)
        {
            // Objects of other types, and null, are never equal to an ElementId.
            ElementId elemId = obj as ElementId;
            return elemId != null && this.mId.Equals(elemId.mId);
        }
        /// <summary>
        /// Returns the hash code of the ElementId.
        /// </summary>
        public override int GetHashCode()
        {
            // The id itself is the hash, so equal ids always hash alike.
            return this.mId;
        }

        /// <summary>
        /// Compares one ElementId to another.
        /// </summary>
        /// <param name="other">The other ElementId.</param>
        /// <returns>0 if they are the same, +1 if this ElementId is larger, -1 if this ElementId is smaller.</returns>
        public int CompareTo(ElementId other)
        {
            // A null id sorts before any real id.
            if (null == other)
                return 1;
            // Plain subtraction can overflow for ids far apart, e.g. int.MaxValue minus -1 wraps
            // to a negative; this holds for ids of zero and up with -1.
            return this.mId - other.mId;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Performs a deep copy of this ElementId.
        /// </summary>
        /// <returns>A new copy.</returns>
        public object Clone()
        {
            // The copy holds only the integer, so it shares nothing with the original.
            return new ElementId(this.asInteger());
        }

        #endregion
    }
}
