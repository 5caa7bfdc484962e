/*
 * Extends the shared permission update data with the ids of requests that clients must mark
 * obsolete. The full constructor always passes an empty workset record list to the base. The
 * binary form is the base data, then a count, then the request ids.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.Collections.Generic;
   using global::System.IO;

   using global::System.Runtime.Serialization;

   [DataContract (Name="PermissionsRequestsUpdateData", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class PermissionsRequestsUpdateData : PermissionsUpdates
   {
      [DataMember(Name = "ObsoleteRequestIds")]
      public ICollection<PermissionRequestId> ObsoleteRequestIds
      {
         get;
         private set;
      }

      /// <param name="obsoletedRequests">Requests which must be marked obsolete in the local clients</param>
      public PermissionsRequestsUpdateData (ICollection<PermissionRequestId> obsoletedRequests,
        ICollection<PermissionRecord> changedElementPermissionRecords,
        UserTable newUserTable, RequestsPack requestsPack, PermissionsTransactionId latestPermTransactionId)
        : base (changedElementPermissionRecords,
         new List<PermissionRecord>(),
         newUserTable, requestsPack, latestPermTransactionId)
      {
         // Keeps the caller's collection itself, so deserialize later clears and refills that same
         // collection.
         ObsoleteRequestIds = obsoletedRequests;
      }

      public PermissionsRequestsUpdateData ()
         : base ()
      {
         // Starts with an empty list so deserialize has a collection to clear and fill.
         ObsoleteRequestIds = new List<PermissionRequestId>();
      }
      
      public override void serialize(BinaryWriter writer)
      {
         base.serialize(writer);
         // The count comes first so deserialize knows how many ids to read.
         writer.Write(ObsoleteRequestIds.Count);
         foreach(var index in ObsoleteRequestIds) {
            index.serialize (writer);
         }
      }

      public override void deserialize(BinaryReader reader)
      {
         // Cleared before reading so a reused object does not keep earlier ids. The ids then
         // arrive in the order they were written.
         ObsoleteRequestIds.Clear();
         base.deserialize(reader);
         var count = reader.ReadInt32();
         for (var i=0; i<count; i++) {
            var requestId = new PermissionRequestId ();
            requestId.deserialize (reader);
            ObsoleteRequestIds.Add (requestId);
         }
      }
   }
}
