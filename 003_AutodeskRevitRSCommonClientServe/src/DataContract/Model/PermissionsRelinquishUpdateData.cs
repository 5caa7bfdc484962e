/*
 * Extends the shared permission update data with the set of element permission ids given up in a
 * relinquish. Its binary form is the base data, then a count, then that many ids.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.Collections.Generic;
   using global::System.Runtime.Serialization;
   using global::System.IO;

   [DataContract (Name="PermissionsRelinquishUpdateData", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class PermissionsRelinquishUpdateData : PermissionsUpdates
   {
      [DataMember (Name="RelinquishedElementIds")]
      public ISet<ElementPermissionId> RelinquishedElementIds
      {
         get;
         // Replaced only by the constructors; deserialize refills the existing set.
         private set;
      }

      public PermissionsRelinquishUpdateData(ISet<ElementPermissionId> relinquishedElementIds, ICollection<PermissionRecord> changedElementPermissionRecords, ICollection<PermissionRecord> updatedWorksetPermissionRecords, UserTable newUserTable, RequestsPack requestsPack, PermissionsTransactionId latestPermTransactionId)
         : base(changedElementPermissionRecords, updatedWorksetPermissionRecords, newUserTable, requestsPack, latestPermTransactionId)
      {
         this.RelinquishedElementIds = relinquishedElementIds;
      }

      public PermissionsRelinquishUpdateData()
         : base()
      {
         // Starts with an empty set so deserialize has a collection to clear and fill.
         this.RelinquishedElementIds = new HashSet<ElementPermissionId>();
      }

      public override void serialize(BinaryWriter writer)
      {
         base.serialize(writer);
         // Writes the count as a 32-bit integer before the ids so deserialize knows how many to
         // read.
         writer.Write(RelinquishedElementIds.Count);
         foreach(var index in RelinquishedElementIds) {
            index.serialize(writer);
         }
      }

      public override void deserialize(BinaryReader reader)
      {
         // Empties the set first so a reused object holds only what is read here.
         RelinquishedElementIds.Clear();
         base.deserialize(reader);
         var count = reader.ReadInt32();
         for (var i = 0; i < count; i++) {
            var id = new ElementPermissionId();
            id.deserialize(reader);
            // A duplicate id in the data is not stored twice, because the set keeps only one copy.
            RelinquishedElementIds.Add(id);
         }
      }
   }
}
