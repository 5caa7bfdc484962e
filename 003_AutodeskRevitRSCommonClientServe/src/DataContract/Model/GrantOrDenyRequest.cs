/*
 * Pairs a permission request id with a set of element permission ids for data-contract transfer.
 * Unlike ElementPermissionRequest, it has no user, no timestamp and no binary serialize methods.
 * Clone builds a blank instance and fills it through assign, so the default constructor must
 * create the id set that assign clears. Ordering and hashing use only the request id, while Equals
 * also compares the id sets.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Used when we want to specify grant or deny on a specific request. 
    /// This is mean for request status change pruposes on the ElementPermissionRequestManager.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class GrantOrDenyRequest : IComparable<GrantOrDenyRequest>, ICloneable
    {
        /// <summary>
        /// Creates non-null members, because assign calls Clear on the set and Clone goes through
        /// assign.
        /// </summary>
        public GrantOrDenyRequest()
        {
            mRequestId = new PermissionRequestId();
            mElemIds = new ElementPermissionIdSet();
        }

        /// <summary>
        /// A null reqId throws NullReferenceException from the Clone call.
        /// </summary>
        public GrantOrDenyRequest(PermissionRequestId reqId, ElementPermissionIdSet elemIds)
        {
            mRequestId = reqId.Clone() as PermissionRequestId;
            mElemIds = new ElementPermissionIdSet(elemIds);
        }

        /// <summary>
        /// Refills the existing set in place rather than taking other's set object, so references
        /// obtained earlier through ElementIdSet see the new ids.
        /// </summary>
        public void assign(GrantOrDenyRequest other)
        {
            mRequestId = other.mRequestId.Clone() as PermissionRequestId;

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

        public ElementPermissionIdSet ElementIdSet
        {
          get { return mElemIds; }
          set { mElemIds = value; }
        }

        /// <summary>
        /// Implemented comparison operator for GrantOrDenyRequest.
        /// </summary>
        /// <param name="other">Other GrantOrDenyRequest to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(GrantOrDenyRequest other)
        {
            // A null other gives 1. Otherwise the result comes only from comparing the request
            // ids.
            if (other == null) return 1;
            return mRequestId.CompareTo(other.mRequestId);
        }

        public override bool Equals(object obj)
        {
            var other = obj as GrantOrDenyRequest;
            return other != null &&
                    mRequestId.Equals(other.mRequestId) &&
                     mElemIds.Equals(other.mElemIds);
        }

        public override int GetHashCode()
        {
            // Hashes only the request id, which Equals also requires to match.
            return mRequestId.GetHashCode();
        }

        [DataMember(Name = "RequestId")]
        private PermissionRequestId mRequestId;

        [DataMember(Name = "ElemIds")]
        private ElementPermissionIdSet mElemIds;

        public object Clone()
        {
            var other = new GrantOrDenyRequest();
            other.assign(this);
            return other;
        }
    }
}
