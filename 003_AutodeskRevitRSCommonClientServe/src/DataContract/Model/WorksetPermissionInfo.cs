/*
 * Permission info for worksets that adds no state to PermissionInfo. Its constructors forward the
 * owner or the source object to the base. Comparison, equality, hashing and cloning defer to the
 * base after narrowing to this type.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   [DataContract(Name = "WorksetPermissionInfo", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class WorksetPermissionInfo : PermissionInfo, IComparable<WorksetPermissionInfo>
   {

      #region EXTENDED_CONSTRUCTORS

      public WorksetPermissionInfo(UserId owner)
         : base(owner)
      {
      }

      public WorksetPermissionInfo(WorksetPermissionInfo permInfo)
         : base(permInfo)
      {
      }

      // default constructor
      public WorksetPermissionInfo()
      {
      }

      #endregion // EXTENDED_CONSTRUCTORS

      #region SPECIALIZED
      public override EpisodeId GrantDate
      {
         get { throw new NotImplementedException(); }
         set { throw new NotImplementedException(); }
      }

      public override String ToString()
      {
         // Builds the text from the base's user id field, with no separator.
         return ("WorksetPermissionInfo" + mUserId.ToString());
      }

      public int CompareTo(WorksetPermissionInfo other)
      {
         if (other == null)
            return (1);
         return (base.CompareTo(other));
      }

      public override int CompareTo(PermissionInfo other)
      {
         if (other == null)
            return (1);

         // A WorksetPermissionInfo goes through the typed overload, and any other PermissionInfo
         // uses the base comparison directly, so both paths give the base result.
         WorksetPermissionInfo otherWPermInf = other as WorksetPermissionInfo;
         if (otherWPermInf != null)
            return (CompareTo(otherWPermInf));

         return (base.CompareTo(other));
      }


      public override Boolean Equals(global::System.Object obj)
      {
         WorksetPermissionInfo other = obj as WorksetPermissionInfo;
         // Only another WorksetPermissionInfo, or a subclass of it, can be equal. A plain
         // PermissionInfo holding the same data is not equal.
         return ((other != null) && base.Equals(other));
      }

      public override Int32 GetHashCode()
      {
         return (base.GetHashCode());
      }

      public override Object Clone()
      {
         return (new WorksetPermissionInfo(this));
      }

      #endregion // SPECIALIZED
   }
}
