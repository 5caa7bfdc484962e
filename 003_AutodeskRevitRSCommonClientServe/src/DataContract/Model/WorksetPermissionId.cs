/*
 * Permission id for worksets, built as a GUID-based PermissionId subtype with its own invalid
 * instance and with copy and clone support. Ordering and equality defer to the base class.
 * Comparing against a plain PermissionId falls back to the base comparison, while equality holds
 * only between two workset permission ids.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   //=================================================================================
   //                         WorksetPermissionId
   //=================================================================================

   [DataContract(Name = "WorksetPermissionId", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class WorksetPermissionId : PermissionId, IComparable<WorksetPermissionId>
   {
      #region INVALID

      /// <summary>
      /// Every Invalid call returns this one shared instance, so calling assign on it would change
      /// what all callers see.
      /// </summary>
      private static WorksetPermissionId sInvalid = new WorksetPermissionId(GUIDValue.Invalid);

      public static new WorksetPermissionId Invalid
      {
         get { return (sInvalid); }
      }

      public static new bool isValid(WorksetPermissionId worksetPermissionId)
      {
         // Checks the GUID alone. A null argument throws NullReferenceException.
         return (worksetPermissionId.GUIDValue.isValid());
      }

      #endregion // INVALID

      #region EXTENDED_CONSTRUCTORS

      public WorksetPermissionId(GUIDValue guid)
         : base(guid)
      {
      }

      // Copy constructor
      public WorksetPermissionId(WorksetPermissionId elemId)
         : base(elemId.mGuid)
      {
         // Empty.
      }

      // Default constructor
      public WorksetPermissionId()
         : base()
      {
         // Empty.
      }

      #endregion // EXTENDED_CONSTRUCTORS

      #region SPECIALIZED

      public void assign(WorksetPermissionId other)
      {
         // Copies only the GUID, which is the state this class holds through its base.
         GUIDValue = other.GUIDValue;
      }

      public int CompareTo(WorksetPermissionId other)
      {
         if (other == null)
            return (1);
         return (base.CompareTo(other));
      }

      //------------------------------
      public override int CompareTo(PermissionId other)
      {
         if (other == null)
            return (1);

         // Both branches end in base.CompareTo. The typed overload only adds its null check, which
         // has already been done above.
         WorksetPermissionId otherWPerm = other as WorksetPermissionId;
         if (otherWPerm != null)
            return (CompareTo(otherWPerm));

         return (base.CompareTo(other));
      }

      public override Boolean Equals(global::System.Object obj)
      {
         WorksetPermissionId other = obj as WorksetPermissionId;
         // The as cast makes a base PermissionId with the same GUID unequal to this one.
         return ((other != null) && base.Equals(other));
      }

      public override Int32 GetHashCode()
      {
         return (base.GetHashCode());
      }

      public override String ToString()
      {
         return (String.Format("WorksetPermissionId({0})", base.ToString()));
      }

      public override Object Clone()
      {
         return (new WorksetPermissionId(this));
      }

      #endregion // SPECIALIZED

   };
}
