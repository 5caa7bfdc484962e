using System;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Holds ownership information about a element in a workshared Revit model.
    /// This is designed as a read-only object returned by queries.
    /// </summary>
    public class ElementPermissionRecord : ISerializableData, ICloneable, IValidationCheck
    {
        /// <summary>
        /// A permission record for the element.
        /// </summary>
        private PermissionRecord mPermRecord;
        /// <summary>
        /// The workset permission ID residing of the element.
        /// </summary>
        private WorksetPermissionId mWorksetPermissionId;

        /// <summary>
        /// The episode ID when the element is created.
        /// </summary>
        private EpisodeId mCreationDate;

        /// <summary>
        /// Constructs a element permission record from the element permission
        /// id, info and workset permission ID.
        /// </summary>
        /// <param name="permElemId">The element permission ID to the ElementPermissionRecord.</param>
        /// <param name="permInfo">The permission info to the ElementPermissionRecord.</param>
        /// <param name="worksetPermissionId">The workset permission ID to the ElementPermissionRecord.</param>
        /// <param name="creationDate">The creation date to the ElementPermissionRecord.</param>
        public ElementPermissionRecord(
               PermissionId permElemId, 
               PermissionInfo permInfo,
               WorksetPermissionId worksetPermissionId, 
               EpisodeId creationDate
               )
        {
            // The id and info are passed on as given; the workset id is cloned, so later changes
            // to the caller's workset id do not reach this record.
            mPermRecord = new PermissionRecord(permElemId, permInfo);
            // If worksetPermissionId is null, this line throws.
            mWorksetPermissionId = worksetPermissionId.Clone() as WorksetPermissionId;
            // The creation date is held by reference, not copied.
            mCreationDate = creationDate;
        }

        /// <summary>
        /// Constructs a ElementPermissionRecord from an existing one. 
        /// </summary>
        /// <param name="permRd">The element permissions record model.</param>
        public ElementPermissionRecord(ElementPermissionRecord permRd)
        {
            // The PermissionRecord copy constructor decides how deep the id and info are copied.
            mPermRecord = new PermissionRecord(permRd.mPermRecord);
            // The workset id is cloned, so the two records do not share it.
            mWorksetPermissionId = permRd.WorksetPermissionId.Clone() as WorksetPermissionId;
            // The creation date object is shared with the source.
            mCreationDate = permRd.mCreationDate;
        }

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ElementPermissionRecord()
        {
            // An empty element id and extended info are used, so ElementPermissionId below returns
            // a non-null object and deserialize has objects to fill.
            mPermRecord = new PermissionRecord(new ElementPermissionId(), new ElementPermissionInfoExt());
            // An empty workset id object, so deserialize has something to read into.
            mWorksetPermissionId = new WorksetPermissionId();
            // An invalid creation date means no creation episode is set.
            mCreationDate = EpisodeId.Invalid;
        }

        #region ElementPermissionRecord basic data access

        /// <summary>
        /// The element permission id. 
        /// </summary>
        public ElementPermissionId ElementPermissionId
        {
            // Returns null when the stored id is not an ElementPermissionId.
            get { return mPermRecord.PermElementId as ElementPermissionId; }
        }
        /// <summary>
        /// The workset permission id to the ElementPermission.
        /// </summary>
        public WorksetPermissionId WorksetPermissionId
        {
            get { return mWorksetPermissionId; }
        }

        /// <summary>
        /// The PermissionRecord data. 
        /// </summary>
        public PermissionRecord PermissionRecord
        {
            // Returns the held record itself, so changes to it change this object.
            get { return mPermRecord; }
        }

        /// <summary>
        /// The creation date of the element.
        /// </summary>
        public EpisodeId CreationDate
        {
            get { return mCreationDate; }
        }
        #endregion

        /// <summary>
        /// Whether or not the object is valid.
        /// </summary>
        /// <returns>True if it contains a valid ElementPermissionId,
        /// a valid WorksetPermissionId and valid element permission info, false if not.</returns>
        public bool isValid()
        {
            // The creation date is not checked; a record with an invalid creation date can still
            // be valid.
            return mWorksetPermissionId.isValid() && mPermRecord.isValid();
        }

        /// <summary>
        /// Returns the string form of this object.
        /// </summary>
        public override string ToString()
        {
            // The creation date is printed as its integer value.
            return String.Format("ElementPermissionRecord({0},{1},{2})", mPermRecord.ToString(),
                mWorksetPermissionId.ToString(), mCreationDate.asInteger());
        }

        #region ISerializableData Members

        /// <summary>
        /// Serializes this object using a binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void serialize(global::System.IO.BinaryWriter writer)
        {
            // Write order is permission record, workset id, creation date; deserialize must read
            // in this order.
            mPermRecord.serialize(writer);
            mWorksetPermissionId.serialize(writer);
            mCreationDate.serialize(writer);
        }

        /// <summary>
        /// Deserializes this object using a binary reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public virtual void deserialize(global::System.IO.BinaryReader reader)
        {
            // Reads in the order serialize writes; the default constructor makes each part ready
            // to be filled.
            mPermRecord.deserialize(reader);
            mWorksetPermissionId.deserialize(reader);
            mCreationDate.deserialize(reader);
        }
        #endregion

        #region IComparable

        /// <summary>
        /// Compares this element permission information to another to determine
        /// relative ordering.
        /// </summary>
        /// <param name="other">The ElementPermissionRecord to compare to.</param>
        /// <returns>0 if they are equal, +1 if this is larger, -1 if smaller.</returns>
        public int CompareTo(ElementPermissionRecord other)
        {
            // A null record sorts before any real one.
            if (null == other)
                return 1;
            // Only the permission record is used for ordering, while Equals also compares workset
            // id and creation date, so CompareTo can return 0 for records that are not equal.
            return this.mPermRecord.CompareTo(other.mPermRecord);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            ElementPermissionRecord permRecord = obj as ElementPermissionRecord;
            // Equality needs all three parts to match.
            return permRecord != null &&
                   this.mPermRecord.Equals(permRecord.mPermRecord) &&
                   this.mWorksetPermissionId.Equals(permRecord.mWorksetPermissionId) &&
                   this.mCreationDate.Equals(permRecord.mCreationDate);
        }

        /// <inheritdoc/>    
        public override int GetHashCode()
        {
            // The hash uses the permission record only, so equal records always hash alike.
            return mPermRecord.GetHashCode();
        }

        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Creates a deep copy of this ElementPermissionRecord.
        /// </summary>
        /// <returns>The copy record.</returns>
        public object Clone()
        {
            // The copy constructor clones the workset id; the creation date object is shared with
            // the source.
            return new ElementPermissionRecord(this);
        }

        #endregion

        /// <summary>
        /// Determines whether or not the element with the same 
        /// element id of the permission instance has been deleted.
        /// </summary>
        /// <returns>True if the element has been deleted, or False otherwise.</returns>
        public bool isDeleted()
        {
            // A record counts as deleted when its grant date equals the special
            // deleted-from-central episode id.
            return this.PermissionRecord.PermInfo.GrantDate.Equals(EpisodeId.DeletedFromCentralEpisodeId);
        }
    }
}
