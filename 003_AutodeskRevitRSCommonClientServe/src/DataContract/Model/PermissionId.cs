/*
 * Base for permission ids that are identified by a single GUID value. Validity, the binary form,
 * ordering, equality and hashing all go through that GUID, and each subclass supplies Clone.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;

   [global::System.Runtime.Serialization.DataContract (Name="PermissionId", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public abstract class PermissionId : ISerializableData, global::System.IComparable<PermissionId>, global::System.ICloneable, IValidationCheck
   {
      [global::System.Runtime.Serialization.DataMember (Name="Guid")]
      protected GUIDValue mGuid;

      public abstract object Clone();

      protected PermissionId (GUIDValue guid)
      {
         mGuid = guid;
      }

      /// <summary>
      /// Without a GUID the id starts invalid, so isValid is false until GUIDValue is set or read
      /// in.
      /// </summary>
      protected PermissionId ()
         : this (GUIDValue.Invalid) 
      {
      }

      public GUIDValue GUIDValue
      {
         get
         {
            return this.mGuid;
         }
         set
         {
            this.mGuid = value;
         }
      }

      public override string ToString()
      {
         return "PermissionId" + mGuid.ToString();
      }

      public virtual bool isValid()
      {
         return this.mGuid.isValid();
      }

      /// <summary>
      /// The binary form is just the GUID, and deserialize overwrites the current GUID in place.
      /// </summary>
      public virtual void serialize(global::System.IO.BinaryWriter writer)
      {
         this.mGuid.serialize(writer);
      }

      public virtual void deserialize(global::System.IO.BinaryReader reader)
      {
         this.mGuid.deserialize(reader);
      }

      public virtual int CompareTo (PermissionId other)
      {
         if (other == null) 
         {
            return 1;
         }
         // A null other sorts first, so this id compares greater.
         return mGuid.CompareTo (other.GUIDValue);
      }

      public override bool Equals(object obj)
      {
         // At this level, any PermissionId with the same GUID counts as equal, whatever its
         // subclass.
         PermissionId rhs = obj as PermissionId;
         return ((rhs != null) && (this.mGuid.Equals (rhs.mGuid)));
      }

      public override int GetHashCode()
      {
         return this.mGuid.GetHashCode();
      }
   }
}
