using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A ElementPermissionId is an identifier that specifies a unique permission entity in a Worksharing
    /// Monitor-enabled Revit model.
    /// </summary>
    [DataContract(Name = "ElementPermissionId", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ElementPermissionId : PermissionId, IComparable<ElementPermissionId>
    {
        /// <summary>
        /// The original element ID.
        /// </summary>
        [DataMember(Name = "OriginalElementId")]
        private OriginalElementId mOriginalElementId;

        /// <summary>
        /// Caches the hash; zero means not yet computed.
        /// </summary>
        private int mHashCode;

        /// <summary>
        /// Constructs a ElementPermissionId from a GUID.
        /// </summary>
        public ElementPermissionId(GUIDValue guid, OriginalElementId originalElementId) : base(guid)
        {
            // The original element id is held by reference, not copied.
            mOriginalElementId = originalElementId;
        }

        /// <summary>
        /// Constructs an element id from an existing element id.
        /// </summary>
        /// <param name="elemId">The element id.</param>
        public ElementPermissionId(ElementPermissionId elemId)
            : base(elemId.mGuid)
        {
            // The copy shares the original element id object with the source.
            mOriginalElementId = elemId.mOriginalElementId;
        }

        /// <summary>
        /// Constructs an invalid element id.
        /// </summary> 
        public ElementPermissionId() : base(Model.GUIDValue.Invalid)
        {
            // Stands for "no element"; isValid is false for this object.
            mOriginalElementId = Model.OriginalElementId.Invalid;
        }

        /// <summary>
        /// Modifies this object with data from the other.
        /// </summary>
        /// <param name="other">The ElementPermissionId whose data needs to be applied to this object.</param>
        public void assign(ElementPermissionId other)
        {
            // The cached hash is reset, since the data it was taken from changes.
            this.mHashCode = 0;
            this.GUIDValue = other.GUIDValue;
            this.mOriginalElementId = other.mOriginalElementId;
        }


        /// <summary>
        /// Whether or not an object is valid.
        /// </summary>
        /// <returns>True if valid, false if invalid.</returns>
        public override bool isValid()
        {
            // Valid only when both the permission GUID and the original element id are valid.
            return base.isValid() && mOriginalElementId.isValid();
        }

        /// <summary>
        /// Converts this ElementPermissionId into the string form.
        /// </summary>
        public override string ToString()
        {
            // The original element id comes first, matching the order used by CompareTo.
            return String.Format("ElementPermissionId({0},{1})", mOriginalElementId.ToString(), base.ToString());
        }

        #region ISerializableData Members
        
        /// <summary>
        /// The original element ID.
        /// </summary>
        public OriginalElementId OriginalElementId
        {
            // Returns the held object itself, so changing it changes this id.
            get { return mOriginalElementId; }
        }
    
        /// <summary>
        /// Serializes this object using a binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <remarks>
        /// ElementPermissionInfos and ElementPermissionIds must be handled together.  Thus, while
        /// both implement ISerializableData, only the ElementPermissionInfoExt ends up calling
        /// this method.
        /// </remarks>
        public override void serialize(global::System.IO.BinaryWriter writer)
        {
            // The original element id is written before the base GUID; deserialize reads them in
            // the same order.
            mOriginalElementId.serialize(writer);
            base.serialize(writer);
        }

        /// <summary>
        /// Deserializes this object using a binary reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <remarks>
        /// ElementPermissionInfos and ElementPermissionIds must be handled together.  Thus, while
        /// both implement ISerializableData, only the ElementPermissionInfoExt ends up calling
        /// this method.
        /// </remarks>
        public override void deserialize(global::System.IO.BinaryReader reader)
        {
            // Reads in the order serialize writes: original element id, then the base data.
            this.mHashCode = 0;
            mOriginalElementId.deserialize(reader);
            base.deserialize(reader);
        }
        #endregion

        #region IComparable
        /// <summary>
        /// Compares this element permission id to another to determine
        /// relative order.
        /// </summary>
        /// <param name="other">The other element permission id to compare to.</param>
        /// <returns>0 if they are the same, +1 if this is larger, -1 if this is smaller.</returns>
        public int CompareTo(ElementPermissionId other)
        {
            // A null id sorts before any real id.
            if (other == null)
                return 1;

            // compare by original element id first, then by the permission id.
            int originalIdRes = this.mOriginalElementId.CompareTo(other.mOriginalElementId);
            // The original element id decides first; the permission GUID only breaks ties.
            if (originalIdRes != 0)
                return originalIdRes;
            // Same original element id: order by the base permission id.
            return base.CompareTo(other);
        }

        /// <inheritdoc/>    
        public override int CompareTo(PermissionId other)
        {
            // A null id sorts before any real one.
            if (other == null)
                return 1;

            // Against a plain PermissionId only the base part is compared.
            if (other is ElementPermissionId)
                return CompareTo((ElementPermissionId)other);
            else
                return base.CompareTo(other);

        }

        /// <inheritdoc/>    
        public override bool Equals(object obj)
        {
            // Equality needs both the original element id and the base data to match.
            ElementPermissionId elemId = obj as ElementPermissionId;
            return elemId != null && this.mOriginalElementId.Equals(elemId.mOriginalElementId) && base.Equals(elemId);
        }

        /// <inheritdoc/>    
        public override int GetHashCode()
        {
            // Computed once and kept; a result that comes out as zero is recomputed on every call.
            if (this.mHashCode == 0)
            {
                // to avoid potential collision using combination formula to combine orignal element id's and permid's hashcode
                int assetPers = base.GetHashCode();
                // The two hashes are combined with a pairing formula so that swapping them gives
                // different results.
                int elemOriginalId = this.mOriginalElementId.GetHashCode();
                // i = asset id's hashcode, j = original element 
                // then: i + j = base * ((i+j)+1) / 2 + j
                long lres = assetPers + elemOriginalId;
                // For example i = 3 and j = 4 give s = 7, then 7 * 8 / 2 + 4 = 32.
                lres = lres * (lres + 1) / 2 + elemOriginalId;
                // Folds the 64-bit result down to an int.
                this.mHashCode = lres.GetHashCode();
            }
            // assign and deserialize reset the value, but an id should still not be changed while
            // it is in a hashed set.
            return this.mHashCode;
        }

        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Creates a deep copy of this ElementPermissionInfo.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public override object Clone()
        {
            // Uses the copy constructor, so the original element id object is shared with the
            // source.
            return new ElementPermissionId(this);
        }
        #endregion
    }
}
