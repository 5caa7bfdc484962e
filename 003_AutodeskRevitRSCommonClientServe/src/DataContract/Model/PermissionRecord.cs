/*
 * Pairs a permission id with its permission info and keeps its own clones of both. The KnownType
 * list names the concrete id and info classes that may stand behind the two abstract fields in
 * data contract form. The binary form is the id followed by the info. Sorting goes by id alone,
 * while Equals requires both parts to match.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.IO;
   using global::System.Linq;
   using global::System.Collections.Generic;
   using global::System.Text;
   using global::System.Runtime.Serialization;

   [DataContract (Name="PermissionRecord", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   [KnownType(typeof(ElementPermissionId))]
   [KnownType(typeof(ElementPermissionInfo))]
   [KnownType(typeof(ElementPermissionInfoExt))]
   [KnownType(typeof(WorksetPermissionInfo))]
   [KnownType(typeof(WorksetPermissionId))]
   public class PermissionRecord : ISerializableData, IComparable<PermissionRecord>, ICloneable
   {
      [DataMember (Name="PermElemId")]
      private PermissionId mPermId;
      [DataMember (Name="PermInfo")]
      private PermissionInfo mPermInfo;

      /// <summary>
      /// Leaves both parts null. The members below call into them, so the parts must be set first,
      /// as data contract deserialization does.
      /// </summary>
      public PermissionRecord()
      {
      }

      public PermissionRecord(PermissionId permElemId, PermissionInfo permInfo)
      {
         // Clones both inputs, so later changes to the caller's objects do not reach this record.
         mPermId = permElemId.Clone() as PermissionId;
         mPermInfo = permInfo.Clone() as PermissionInfo;
      }

      public PermissionRecord(PermissionRecord permRd)
      {
         mPermId = permRd.mPermId.Clone() as PermissionId;
         mPermInfo = permRd.mPermInfo.Clone() as PermissionInfo;
      }

      public PermissionId PermElementId
      {
         get
         {
            // Returns the stored id itself, not a copy.
            return this.mPermId;
         }
      }

      public PermissionInfo PermInfo
      {
         get
         {
            return this.mPermInfo;
         }
         set
         {
            // Stores a clone of the given info, not the caller's object.
            this.mPermInfo = value.Clone() as PermissionInfo;
         }
      }

      public bool isValid()
      {
         return mPermId.isValid() && mPermInfo.isValid();
      }

      public override string ToString()
      {
         return string.Format ("PermissionRecord({0},{1})",
            this.mPermId.ToString(), this.mPermInfo.ToString());
      }

      public void serialize(BinaryWriter writer)
      {
         this.mPermId.serialize(writer);
         this.mPermInfo.serialize(writer);
      }

      public void deserialize(BinaryReader reader)
      {
         // Reads into the existing parts, so their concrete types must already match what was
         // written.
         this.mPermId.deserialize(reader);
         this.mPermInfo.deserialize(reader);
      }

      public int CompareTo(PermissionRecord other)
      {
         if (other == null)
         {
            return 1;
         }
         return mPermId.CompareTo (other.PermElementId);
      }

      public override bool Equals(object obj)
      {
         PermissionRecord rhs = obj as PermissionRecord;
         return ((rhs != null) && mPermId.Equals (rhs.mPermId) && mPermInfo.Equals (rhs.mPermInfo));
      }

      public override int GetHashCode()
      {
         return this.mPermId.GetHashCode();
      }

      public object Clone()
      {
         return new PermissionRecord (this);
      }

      public bool isDeleted()
      {
         // A record counts as deleted when its grant episode equals
         // EpisodeId.DeletedFromCentralEpisodeId.
         return PermInfo.GrantDate.Equals(EpisodeId.DeletedFromCentralEpisodeId);
      }
   }
}
