using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Contains ownership information about a ElementPermissionId needed for the intra-workset Revit model.
    /// </summary>
    [DataContract(Name = "ElementPermissionInfo", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ElementPermissionInfo : PermissionInfo, IComparable<ElementPermissionInfo>
    {
        /// <summary>
        /// The grant date.
        /// </summary>
        [DataMember(Name = "GrantDate")]
        private EpisodeId mGrantDate;

        /// <summary>
        /// Constructs a new ElementPermissionsInfo from userid and grant date details.
        /// </summary>
        /// <param name="userId">The general permission information.</param>
        /// <param name="grantDate">The grant date.</param>
        public ElementPermissionInfo(UserId userId, EpisodeId grantDate)
            :
            base(userId)
        {
            // The grant date is held by reference, not copied.
            mGrantDate = grantDate;
        }

        /// <summary>
        /// Constructs a ElementPermissionInfo from an existing one. 
        /// </summary>
        /// <param name="permInfo">The element permissions information details.</param>
        public ElementPermissionInfo(ElementPermissionInfo permInfo)
            :
            base(permInfo)
        {
            // The copy shares the grant date object with the source.
            mGrantDate = permInfo.mGrantDate;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ElementPermissionInfo()
        {
            // An invalid grant date means no grant yet; isValid is false until one is set.
            mGrantDate = EpisodeId.Invalid;
        }

        #region Common base methods

        /// <summary>
        /// Whether or not an object is valid.
        /// </summary>
        /// <returns>True if valid, false if invalid.</returns>
        public override bool isValid()
        {
            // Valid only when the base owner data and the grant date are both valid.
            return base.isValid() && mGrantDate.isValid();
        }

        /// <summary>
        /// Converts this object into its string form.
        /// </summary>
        /// <returns>The string form.</returns>
        public override string ToString()
        {
            return String.Format("ElementPermissionsInfo({0},{1})", mUserId.ToString(), mGrantDate.ToString());
        }
        #endregion


        #region ElementPermissionsInfo basic data members access

        /// <summary>
        /// The grant date.
        /// </summary>
        public override EpisodeId GrantDate
        {
            get { return mGrantDate; }
            set { mGrantDate = value; }
        }
        #endregion

        #region ISerializableData Members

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
            // The grant date is written before the base data; deserialize reads them in the same
            // order.
            mGrantDate.serialize(writer);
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
            // Reads in the order serialize writes: grant date, then the base data.
            mGrantDate.deserialize(reader);
            base.deserialize(reader);
        }
        #endregion

        #region IComparable

        /// <summary>
        /// Compares this element permission information to another to determine
        /// relative ordering.
        /// </summary>
        /// <param name="other">The element permission id to compare to.</param>
        /// <returns>0 if they are equal, +1 if this is larger, -1 if smaller.</returns>
        public int CompareTo(ElementPermissionInfo other)
        {
            // A null record sorts before any real one.
            if (other == null)
                return 1;

            // The base data orders first; the grant date only breaks ties.
            int basicRes = base.CompareTo(other);
            if (basicRes != 0)
                return basicRes;

            // Uses the GrantDate property of the other object, which a subclass may override.
            return mGrantDate.CompareTo(other.GrantDate);
        }

        /// <inheritdoc/>
        public override int CompareTo(PermissionInfo other)
        {
            if (other == null)
                return 1;

            // Against a plain PermissionInfo only the base part is compared.
            if (other is ElementPermissionInfo)
                return CompareTo((ElementPermissionInfo)other);
            else
                return base.CompareTo(other);
        }

        /// <inheritdoc/>    
        public override bool Equals(object obj)
        {
            ElementPermissionInfo permInfo = obj as ElementPermissionInfo;
            // The grant date takes part in equality but not in the hash below.
            return permInfo != null && base.Equals(permInfo) && mGrantDate.Equals(permInfo.mGrantDate);
        }

        /// <inheritdoc/>    
        public override int GetHashCode()
        {
            // The hash leaves out the grant date, so equal objects still hash alike.
            return base.GetHashCode();
        }
        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Creates a deep copy of this ElementPermissionInfo.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public override object Clone()
        {
            // Uses the copy constructor, so the grant date object is shared with the source.
            return new ElementPermissionInfo(this);
        }
        #endregion
    }
}
