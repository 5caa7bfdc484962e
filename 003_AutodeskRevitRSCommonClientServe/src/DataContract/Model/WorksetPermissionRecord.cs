/*
 * Pairs a permission record with the workset it covers, the episode of the last data change and a
 * deleted flag. It owns a private clone of the workset id. It writes and reads its parts through
 * BinaryWriter and BinaryReader in a fixed order. Records are ordered by the permission record
 * alone, while equality checks every field.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   public class WorksetPermissionRecord : IComparable<WorksetPermissionRecord>, ICloneable, ISerializableData, IValidationCheck
   {
      private PermissionRecord mPermRcd;
      private WorksetId mWorksetId;

      private EpisodeId mLastDataModificationDate;
      private Boolean mIsDeleted;

      public WorksetPermissionRecord(PermissionId permElemId, PermissionInfo permInfo, WorksetId worksetId, EpisodeId lastDataModificationDate, Boolean isDeleted)
      {
         mPermRcd = new PermissionRecord(permElemId, permInfo);
         // Cloning keeps later changes to the caller's WorksetId, such as a deserialize into it,
         // out of this record.
         mWorksetId = worksetId.Clone() as WorksetId; // GUARANTEED by WorksetId contract
         mLastDataModificationDate = lastDataModificationDate;
         mIsDeleted = isDeleted;
      }


      public WorksetPermissionRecord(WorksetPermissionRecord permRd)
      {
         mPermRcd = new PermissionRecord(permRd.mPermRcd);
         mWorksetId = permRd.WorksetId.Clone() as WorksetId; // GUARANTEED by WorksetId contract
         mLastDataModificationDate = permRd.mLastDataModificationDate;
         mIsDeleted = permRd.IsDeleted;
      }

      public WorksetPermissionRecord()
      {
          // A default record starts invalid, with workset id -1 and an invalid episode, ready to
          // be filled by deserialize.
          mPermRcd = new PermissionRecord(new WorksetPermissionId(), new WorksetPermissionInfo());  
          mWorksetId = new WorksetId();
          mLastDataModificationDate = EpisodeId.Invalid;
          mIsDeleted = false;
      }


      public WorksetPermissionId WorksetPermissionId
      {
         // Yields null when the stored permission id is some other PermissionId type.
         get { return (mPermRcd.PermElementId as WorksetPermissionId); }
      }

      public WorksetId WorksetId
      {
         get { return (mWorksetId); }
      }

      public EpisodeId LastDataModificationDate
      {
         get { return (mLastDataModificationDate); }
      }

      public Boolean IsDeleted
      {
         get { return (mIsDeleted); }
         set { mIsDeleted = value; }
      }

      public PermissionRecord PermissionRecord
      {
         get { return (mPermRcd); }
      }

      public Boolean isValid()
      {
         // Requires a non-negative workset id and a valid permission record, so a
         // default-constructed record fails the first test.
         return (mWorksetId.isValid() && mPermRcd.isValid());
      }

      public override String ToString()
      {
         return (String.Format("WorksetPermissionRecord({0},{1},{2})", mPermRcd.ToString(), mWorksetId.ToString(), mLastDataModificationDate.asInteger()));
      }

      public virtual void serialize(BinaryWriter writer)
      {
         // The write order is permission record, workset id, then date. Deserialize reads the same
         // sequence, so the two methods must change together.
         mPermRcd.serialize(writer);
         mWorksetId.serialize(writer);
         mLastDataModificationDate.serialize(writer);
      }

      public virtual void deserialize(BinaryReader reader)
      {
         mPermRcd.deserialize(reader);
         mWorksetId.deserialize(reader);
         mLastDataModificationDate.deserialize(reader);
      }

      public int CompareTo(WorksetPermissionRecord other)
      {
         if (other == null)
            return (1);

         // Two records can compare as 0 yet differ in workset, date or deleted flag, so sorted
         // order and Equals need not agree.
         return (mPermRcd.CompareTo(other.mPermRcd));
      }

      public override Boolean Equals(global::System.Object obj)
      {
         WorksetPermissionRecord other = obj as WorksetPermissionRecord;
         return ((other != null) 
            && (mPermRcd.Equals(other.mPermRcd) &&
                (mWorksetId.Equals(other.mWorksetId)) &&
                (mIsDeleted.Equals(other.mIsDeleted)) &&
                (mLastDataModificationDate.Equals(other.mLastDataModificationDate))));
      }

      public override Int32 GetHashCode()
      {
         return (base.GetHashCode());
     
      }

      public Object Clone()
      {
         return (new WorksetPermissionRecord(this));
      }
   };
}
