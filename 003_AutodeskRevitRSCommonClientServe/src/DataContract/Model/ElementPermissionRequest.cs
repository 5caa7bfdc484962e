/*
 * Holds one permission request: a request id, a creation timestamp, a user id and a set of element
 * permission ids. It travels either as a data contract or through a hand-written binary format.
 * serialize and deserialize handle the four fields in the same order, so a stream written by one
 * can be read back by the other only while those orders stay matched. Clone builds a blank
 * instance and fills it through assign. Ordering and hashing use only the request id, while Equals
 * compares all four fields.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Contains a set of element permission Id's which are either being requested or released.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    [KnownType(typeof(ElementPermissionId))]
    public class ElementPermissionRequest : ISerializableData, IComparable<ElementPermissionRequest>, ICloneable
    {
        /// <summary>
        /// Gives every field a non-null starting value, because deserialize and assign write into
        /// the existing member objects rather than replacing them.
        /// </summary>
        public ElementPermissionRequest()
        {
            mRequestId = new PermissionRequestId();
            mCreationTimeStamp = new TimeStamp(0);
            mUserId = UserId.Unassigned;
            mElemIds = new ElementPermissionIdSet();
        }

        /// <summary>
        /// The request id is cloned and the id set is handed to the ElementPermissionIdSet
        /// constructor, while the user id and timestamp are stored as given. A null reqId throws
        /// NullReferenceException from the Clone call.
        /// </summary>
        public ElementPermissionRequest(PermissionRequestId reqId,
                                        UserId userId,
                                        TimeStamp creationTime, 
                                        ElementPermissionIdSet elemIds)
        {
            mRequestId = reqId.Clone() as PermissionRequestId;
            mCreationTimeStamp = creationTime;
            mUserId = userId;
            mElemIds = new ElementPermissionIdSet(elemIds);
        }

        /// <summary>
        /// The element id set is cleared and refilled in place, so the set object itself is kept.
        /// Any reference obtained earlier through ElementIdSet therefore sees the new ids.
        /// </summary>
        public void assign(ElementPermissionRequest other)
        {
            mRequestId = other.mRequestId.Clone() as PermissionRequestId;
            mCreationTimeStamp = other.mCreationTimeStamp;
            mUserId = other.mUserId;

            mElemIds.Clear();
            foreach( var id in other.mElemIds )
            {
                mElemIds.Add(id);
            }
        }

        public PermissionRequestId RequestId
        {
          get { return mRequestId; }
          set { mRequestId = value; }
        }

        public TimeStamp CreationTimeStamp
        {
          get { return mCreationTimeStamp; }
          set { mCreationTimeStamp = value; }
        }

        public UserId UserId
        {
          get { return mUserId; }
          set { mUserId = value; }
        }

        /// <summary>
        /// The setter swaps in a different set object, unlike assign, which refills the existing
        /// one.
        /// </summary>
        public ElementPermissionIdSet ElementIdSet
        {
          get { return mElemIds; }
          set { mElemIds = value; }
        }

        /// <summary>
        /// Member serialization, used to serialize.
        /// </summary>
        public void serialize(BinaryWriter writer)
        {
            // This field order must match deserialize exactly, since the binary form carries no
            // field names or markers.
            mRequestId.serialize(writer);
            mCreationTimeStamp.serialize(writer);
            mUserId.serialize(writer);
            mElemIds.serialize(writer);
        }

        /// <summary>
        /// Member deserialization, used to deserialize.
        /// </summary>
        public void deserialize(BinaryReader reader)
        {
            // Reads into the member objects the constructor created, in the same order serialize
            // wrote them.
            mRequestId.deserialize(reader);
            mCreationTimeStamp.deserialize(reader);
            mUserId.deserialize(reader);
            mElemIds.deserialize(reader);
        }

        /// <summary>
        /// Implemented comparison operator for ElementPermissionRequest.
        /// </summary>
        /// <param name="other">Other ElementPermissionRequest to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(ElementPermissionRequest other)
        {
            // A null other gives 1. Otherwise only the request ids decide the result, so requests
            // with the same id but different users or element sets compare as 0, while Equals
            // tells them apart.
            if (other == null) return 1;
            return mRequestId.CompareTo(other.mRequestId);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ElementPermissionRequest;
            return other != null &&
                    mRequestId.Equals(other.mRequestId) &&
                     mCreationTimeStamp.Equals(other.mCreationTimeStamp) &&
                      mUserId.Equals(other.mUserId) && 
                       mElemIds.Equals(other.mElemIds);
        }

        public override int GetHashCode()
        {
            // Hashes only the request id, which Equals also requires to match.
            return mRequestId.GetHashCode();
        }

        [DataMember(Name = "RequestId")]
        private PermissionRequestId mRequestId;

        [DataMember(Name = "CreationTimeStamp")]
        private TimeStamp mCreationTimeStamp;

        [DataMember(Name = "UserId")]
        private UserId mUserId;

        [DataMember(Name = "ElemIds")]
        private ElementPermissionIdSet mElemIds;

        /// <summary>
        /// Creates a blank request and copies this one into it through assign, so the clone gets
        /// its own element id set object and a cloned request id.
        /// </summary>
        public object Clone()
        {
            var other = new ElementPermissionRequest();
            other.assign(this);
            return other;
        }
    }
}
