/*
 * Base for permission details tied to an owning user. Validity, the binary form, ordering,
 * equality and hashing use only the owner. Subclasses supply the grant episode through GrantDate
 * and their own Clone.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;

   [global::System.Runtime.Serialization.DataContract (Name="PermissionInfo", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public abstract class PermissionInfo : ISerializableData, global::System.IComparable<PermissionInfo>, global::System.ICloneable
   {
      [global::System.Runtime.Serialization.DataMember (Name="UserId")]
      protected UserId mUserId;

      public abstract EpisodeId GrantDate
      {
         get;
         set;
      }

      public abstract object Clone();

      protected PermissionInfo (global::Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.UserId owner)
      {
         this.mUserId = owner;
      }

      /// <summary>
      /// Copies only the owner; any subclass state is left to the subclass constructor.
      /// </summary>
      protected PermissionInfo (PermissionInfo permInfo)
         : this (permInfo.mUserId) 
      {
      }

      /// <summary>
      /// A default info belongs to UserId.Unassigned.
      /// </summary>
      protected PermissionInfo()
         : this (global::Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.UserId.Unassigned) 
      {
      }

      public UserId Owner
      {
         get
         {
            return this.mUserId;
         }
         set
         {
            this.mUserId = value;
         }
      }

      public virtual bool isValid()
      {
         return mUserId.isValid();
      }

      /// <summary>
      /// Writes only the owner, so a subclass that adds fields must extend both serialize and
      /// deserialize in matching order.
      /// </summary>
      public virtual void serialize(global::System.IO.BinaryWriter writer)
      {
         mUserId.serialize(writer);
      }

      public virtual void deserialize(global::System.IO.BinaryReader reader)
      {
         mUserId.deserialize(reader);
      }

      public virtual int CompareTo(PermissionInfo other)
      {
         if (other == null)
         {
            return 1;
         }
         return mUserId.CompareTo (other.mUserId);
      }

      public override bool Equals(object obj)
      {
         PermissionInfo rhs = obj as PermissionInfo;
         // Two infos with the same owner are equal here even if their GrantDate values differ.
         return ((rhs != null) && (mUserId.Equals (rhs.mUserId)));
      }

      public override int GetHashCode()
      {
         return this.mUserId.GetHashCode();
      }
   }
}
