/*
 * Extends the shared permission update data with the id of the request placed during an element
 * checkout, which may be null. Its binary form is the base data, then a presence flag, then the
 * request id if there is one.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.Collections.Generic;
   using global::System.IO;

   public class PermissionsElementCheckoutUpdateData : PermissionsUpdates
   {
      public PermissionRequestId RequestPlaced
      {
         get;
         // Set only by the full constructor or by deserialize.
         private set;
      }

      public PermissionsElementCheckoutUpdateData(ICollection<PermissionRecord> changedElementPermissionRecords, ICollection<PermissionRecord> updatedWorksetPermissionRecords, UserTable newUserTable, RequestsPack requestsPack, PermissionRequestId requestPlaced)
         : base(changedElementPermissionRecords, updatedWorksetPermissionRecords, newUserTable, requestsPack)
      {
         this.RequestPlaced = requestPlaced;
      }

      public PermissionsElementCheckoutUpdateData()
         : base()
      {
      }

      public override void serialize(BinaryWriter writer)
      {
         base.serialize(writer);
         if (RequestPlaced != null)
         {
            // A true flag tells deserialize that a request id follows; false means none was
            // written.
            writer.Write(true);
            RequestPlaced.serialize(writer);
         }
         else
         {
            writer.Write(false);
         }
      }

      public override void deserialize(BinaryReader reader)
      {
         base.deserialize(reader);
         // Reads the flag written by serialize. On false, RequestPlaced becomes null rather than
         // keeping an earlier value.
         if (reader.ReadBoolean())
         {
            RequestPlaced = new PermissionRequestId();
            RequestPlaced.deserialize(reader);
         }
         else
         {
            RequestPlaced = null;
         }
      }
   }
}
