using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Extends the ElementPermissionInfo object to include the "modifier" field.
    /// </summary>
    [DataContract(Name = "ElementPermissionInfoExt", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ElementPermissionInfoExt : PermissionInfo, IComparable<ElementPermissionInfoExt>
    {
        /// <summary>
        /// The grant date.
        /// </summary>
        [DataMember(Name = "GrantDate")]
        private EpisodeId mGrantDate;

        /// <summary>
        /// Who modified the element.
        /// </summary>
        [DataMember(Name = "Modifier")]
        private UserId mModifier;

        /// <summary>
        /// Constructs an ElementPermissionsInfoExt from the owner, the modifier and the grant date.
        /// </summary>
        /// <param name="grantDate">The grant date to the ElementPermissionsInfoExt.</param>
        /// <param name="owner">The user name or user id of the owner to the ElementPermissionsInfoExt. Can be master.</param>
        /// <param name="modifier">The user name or user id of the modifier to the ElementPermissionsInfoExt. Can be master.</param>
        public ElementPermissionInfoExt(EpisodeId grantDate, UserId owner, UserId modifier)
            :
            base(owner)
        {
            // Grant date and modifier are structs, so they are held as copies.
            mGrantDate = grantDate;
            mModifier = modifier;
        }

        /// <summary>
        /// Constructs a ElementPermissionsInfoExt from an existing one. 
        /// </summary>
        /// <param name="elemPermInfo">The element permissions info details.</param>
        public ElementPermissionInfoExt(ElementPermissionInfoExt elemPermInfo)
            :
            base(elemPermInfo)
        {
            // Grant date and modifier are structs, so the copy owns its own values.
            mGrantDate = elemPermInfo.mGrantDate;
            mModifier = elemPermInfo.mModifier;
        }

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ElementPermissionInfoExt()
        {
            // Invalid grant date and unassigned modifier mark a record not yet filled in.
            mGrantDate = EpisodeId.Invalid;
            mModifier = UserId.Unassigned;
        }
        #region ElementPermissionsInfo basic data members access

        /// <summary>
        /// The grant date.
        /// </summary>
        public override EpisodeId GrantDate
        {
            get { return mGrantDate; }
            set { mGrantDate = value; }
        }

        /// <summary>
        /// The modifier.
        /// </summary>
        public UserId Modifier
        {
            get { return mModifier; }
            set { mModifier = value; }
        }
        #endregion

        /// <summary>
        /// Whether or not an object is valid.
        /// </summary>
        /// <returns>True if valid, false if invalid.</returns>
        public override bool isValid()
        {
            // The modifier is not checked; a record with an unassigned modifier can still be
            // valid.
            return mGrantDate.isValid() && base.isValid();
        }

        #region ISerializableData Members

        /// <summary>
        /// Serializes this object using a binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void serialize(global::System.IO.BinaryWriter writer)
        {
            // Write order is grant date, then base data, then modifier; deserialize must read in
            // this order.
            mGrantDate.serialize(writer);

            base.serialize(writer);

            mModifier.serialize(writer);
        }

        /// <summary>
        /// Deserializes this object using a binary reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void deserialize(global::System.IO.BinaryReader reader)
        {
            // Reads in the order serialize writes: grant date, base data, modifier.
            mGrantDate.deserialize(reader);

            base.deserialize(reader);

            mModifier.deserialize(reader);
        }
        #endregion

        #region IComparable

        /// <summary>
        /// Compares this element permission information to another to determine
        /// relative ordering.
        /// </summary>
        /// <param name="other">The element permission id to compare to.</param>
        /// <returns>0 if they are equal, +1 if this is larger, -1 if smaller.</returns>
        public override int CompareTo(PermissionInfo other)
        {
            // A null record sorts before any real one.
            if (other == null)
                return 1;

            // Against a plain PermissionInfo only the base part is compared.
            if (other is ElementPermissionInfoExt)
                return this.CompareTo((ElementPermissionInfoExt)other);
            else
                return base.CompareTo(other);
        }


        /// <summary>
        /// Returns the relationship to another permission information.
        /// </summary>
        /// <param name="otherElemPermInfo">Other index permission information to check against.</param>
        /// <returns>-1, 0, or 1, depending upon whether this is less than equal to, or greater
        /// than otherIndicPermInfo.</returns>
        public int CompareTo(ElementPermissionInfoExt otherElemPermInfo)
        {
            // A null record sorts before any real one.
            if (otherElemPermInfo == null)
                return 1;

            // right now we don't need to compare the class type

            int basicRes = base.CompareTo(otherElemPermInfo);
            // Order of keys: base data, then grant date, then modifier.
            if (basicRes == 0)
            {
                basicRes = this.mGrantDate.CompareTo(otherElemPermInfo.mGrantDate);
                if (basicRes == 0)
                    basicRes = this.mModifier.CompareTo(otherElemPermInfo.mModifier);
            }
            return basicRes;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            ElementPermissionInfoExt permInfo = obj as ElementPermissionInfoExt;
            // Equality uses the same three parts as the ordering.
            return permInfo != null && base.Equals(permInfo) &&
                   this.mGrantDate.Equals(permInfo.mGrantDate) &&
                   this.mModifier.Equals(permInfo.mModifier);
        }

         /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash uses the base data only, so equal objects still hash alike.
            return base.GetHashCode();
        }

        #endregion
        #region ICloneable Methods

        /// <summary>
        /// Creates a deep copy of this ElementPermissionInfoExt.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public override object Clone()
        {
            // Uses the copy constructor, which copies the grant date and modifier structs.
            return new ElementPermissionInfoExt(this);
        }
        #endregion

        /// <inheritdoc/>
        public override string ToString()
        {
            // The owner is read through the base class Owner property.
            return String.Format("ElementPermissionsInfoExt({0}, {1}, {2})",
                this.mGrantDate.ToString(), this.Owner.ToString(), this.mModifier.ToString());
        }
    }
}
