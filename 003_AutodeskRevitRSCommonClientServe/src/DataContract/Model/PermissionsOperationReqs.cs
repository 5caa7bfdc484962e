/*
 * Collects, in one data contract, what a permissions operation is asked to do. That covers element
 * snapshots to borrow, self-borrow or relinquish; worksets to acquire or relinquish; requests to
 * grant or deny; flags for placing a request and for removing all permissions; and a user count.
 * It holds no logic, and every property reads or writes its backing field directly.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.Collections.Generic;
   using global::System.Runtime.Serialization;

   [DataContract (Name="PermissionsOperationReqs", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class PermissionsOperationReqs
   {
      /// <summary>
      /// Each field is a data member under the given name, so the wire names stay fixed even if a
      /// property is renamed.
      /// </summary>
      [DataMember (Name="ElementsToBorrow")]
      private ICollection<KingElementSnapshot> mElementsToBorrow;
      [DataMember (Name="ElementsToSelfBorrow")]
      private ICollection<KingElementSnapshot> mElementsToSelfBorrow;
      [DataMember (Name="ElementsToRelinquish")]
      private ICollection<KingElementSnapshot> mElementsToRelinquish;
      [DataMember (Name="WorksetsToAcquire")]
      private ICollection<WorksetPermissionId> mWorksetsToAcquire;
      [DataMember (Name="WorksetsToRelinquish")]
      private ICollection<WorksetPermissionId> mWorksetsToRelinquish;
      /// <summary>
      /// Grant and deny requests are typed as lists, so they have an index order that the
      /// ICollection members do not promise.
      /// </summary>
      [DataMember (Name="RequestsToGrant")]
      private IList<GrantOrDenyRequest> mRequestsToGrant;
      [DataMember (Name="RequestsToDeny")]
      private IList<GrantOrDenyRequest> mRequestsToDeny;
      [DataMember (Name="ToPlaceRequest")]
      private Boolean mToPlaceRequest;
      [DataMember (Name="ToRemoveAllPermissions")]
      private Boolean mToRemoveAllPermissions;
      /// <summary>
      /// A plain count carried with the request; nothing here checks it against the collections.
      /// </summary>
      [DataMember (Name="UserCount")]
      private int mUserCount;

      /// <summary>
      /// Leaves every collection null, both flags false and the count zero. Callers must assign
      /// each collection they use, because nothing here substitutes an empty one.
      /// </summary>
      public PermissionsOperationReqs()
      {
      }

      public ICollection<KingElementSnapshot> ElementsToBorrow
      {
         get
         {
            // Returns the stored collection itself, so edits through it change this object. The
            // setters likewise keep the caller's collection rather than a copy.
            return this.mElementsToBorrow;
         }
         set
         {
            this.mElementsToBorrow = value;
         }
      }

      public ICollection<KingElementSnapshot> ElementsToSelfBorrow
      {
         get
         {
            return this.mElementsToSelfBorrow;
         }
         set
         {
            this.mElementsToSelfBorrow = value;
         }
      }

      public ICollection<KingElementSnapshot> ElementsToRelinquish
      {
         get
         {
            return this.mElementsToRelinquish;
         }
         set
         {
            this.mElementsToRelinquish = value;
         }
      }

      public ICollection<WorksetPermissionId> WorksetsToAcquire
      {
         get
         {
            return this.mWorksetsToAcquire;
         }
         set
         {
            this.mWorksetsToAcquire = value;
         }
      }

      public ICollection<WorksetPermissionId> WorksetsToRelinquish
      {
         get
         {
            return this.mWorksetsToRelinquish;
         }
         set
         {
            this.mWorksetsToRelinquish = value;
         }
      }

      public IList<GrantOrDenyRequest> RequestsToGrant
      {
         get
         {
            return this.mRequestsToGrant;
         }
         set
         {
            this.mRequestsToGrant = value;
         }
      }

      public IList<GrantOrDenyRequest> RequestsToDeny
      {
         get
         {
            return this.mRequestsToDeny;
         }
         set
         {
            this.mRequestsToDeny = value;
         }
      }

      public Boolean ToPlaceRequest
      {
         get
         {
            return this.mToPlaceRequest;
         }
         set
         {
            this.mToPlaceRequest = value;
         }
      }

      public Boolean ToRemoveAllPermissions
      {
         get
         {
            return this.mToRemoveAllPermissions;
         }
         set
         {
            this.mToRemoveAllPermissions = value;
         }
      }

      public int UserCount
      {
         get
         {
            return this.mUserCount;
         }
         set
         {
            this.mUserCount = value;
         }
      }
   }
}
