/*
 * Identifies a permission request by a single GUID value. It travels either as a data contract or
 * as its GUID's binary form, and it compares, matches and hashes by that GUID.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.IO;

   [global::System.Runtime.Serialization.DataContract (Name="PermissionRequestId", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class PermissionRequestId : ISerializableData, global::System.IComparable<PermissionRequestId>, global::System.ICloneable
   {
      [global::System.Runtime.Serialization.DataMember (Name="Guid")]
      private GUIDValue mGUID;

      /// <summary>
      /// Starts with GUIDValue.Invalid, so isValid is false until a GUID is set or read in.
      /// </summary>
      public PermissionRequestId()
         : this (GUIDValue.Invalid)
      {
      }

      public PermissionRequestId(GUIDValue guid)
      {
         mGUID = guid;
      }

      /// <summary>
      /// Copies the other id's GUID field; Clone builds its copy through this constructor.
      /// </summary>
      public PermissionRequestId(PermissionRequestId permReqId)
         : this (permReqId.mGUID)
      {
      }

      public GUIDValue GUID
      {
         get
         {
            return this.mGUID;
         }
         set
         {
            this.mGUID = value;
         }
      }

      public override string ToString()
      {
         return string.Format ("PermissionRequestId({0})", this.mGUID.ToString());
      }

      public bool isValid()
      {
         return this.mGUID.isValid();
      }

      public void serialize(BinaryWriter writer)
      {
         this.mGUID.serialize (writer);
      }

      public void deserialize(BinaryReader reader)
      {
         // Overwrites the current GUID in place. The update data classes call this on a freshly
         // built id when reading request ids.
         this.mGUID.deserialize (reader);
      }

      public int CompareTo(PermissionRequestId other)
      {
         if (other == null)
         {
            // A null other sorts first, so this id compares greater.
            return 1;
         }
         return mGUID.CompareTo (other.mGUID);
      }

      public override bool Equals(object obj)
      {
         PermissionRequestId rhs = obj as PermissionRequestId;
         return ((rhs != null) && (mGUID.Equals (rhs.mGUID)));
      }

      public override int GetHashCode()
      {
         return mGUID.GetHashCode();
      }

      public object Clone()
      {
         return new PermissionRequestId (this);
      }
   }
}
