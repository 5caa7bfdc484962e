using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   /// <summary>
   ///   .NET wrapper for Revit's Server implementation of the workset id containing an integer value immediate in it.
   ///   It is a managed counterpart for the WorksetId symantically: it _is_ int value.
   /// </summary>
   [DataContract(Name = "WorksetId", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class WorksetId : ISerializableData, IComparable<WorksetId>, ICloneable
   {
      /// <summary>
      ///   MUST REMAIN INT - converting to uint would require the C++ resolution to be changed.
      /// </summary>
      [DataMember(Name = "Id")]
      private int mId;

      /// <summary>
      /// Any negative value is invalid, not just this constant.
      /// </summary>
      public const int invalidId = -1;  // MUST BE INT - see explanation for the 'mId' Keep in mind that conversion back to uint may change resolution if BIM360 gets deployed
      public const int firstId = 0;

      /// <summary>
      ///   Create an invalid workset id.
      /// </summary>
      public WorksetId()
         : this(invalidId)
      {
         // Empty.
      }

      /// <summary>
      ///   Create a workset id with the input integer value.
      /// </summary>
      /// <param name="id"> integer value representing the workset id. </param>
      public WorksetId(int id)
      {
         mId = id;
      }

      /// <summary>
      ///   Copy constructor.
      /// </summary>
      /// <param name="worksetId"> WorksetId object to be copied from. </param>
      public WorksetId(WorksetId worksetId)
         : this(worksetId.mId)
      {
         // Empty.
      }

      private static WorksetId sInvalid = new WorksetId(invalidId);

      public static WorksetId Invalid
      {
         get { return (sInvalid); }
      }

      /// <summary>
      ///   Convert the underlying integer value of the workset id to integer value.
      /// </summary>
      /// <returns> integer value. </returns>
      public int asInteger()
      {
         return (mId);
      }

      /// <summary>
      ///   Check if the integer value of the workset id is valid.
      /// </summary>
      /// <returns> true - if the underlying integer is valid; false - otherwise. </returns>
      public bool isValid()
      {
         return (mId >= 0);  // MUST BE INT - see explanation for the 'mId' Keep in mind that conversion back to uint may change resolution if BIM360 gets deployed
      }

      public override String ToString()
      {
         return ("WorksetId" + mId);
      }

      /// <summary>
      /// Written as a four-byte integer; deserialize reads the same four bytes back.
      /// </summary>
      public void serialize(BinaryWriter writer)
      {
         writer.Write(mId);
      }

      public void deserialize(BinaryReader reader)
      {
         mId = reader.ReadInt32();
      }

      public override Boolean Equals(global::System.Object obj)
      {
         WorksetId other = obj as WorksetId;
         return ((other != null) && mId.Equals(other.mId));
      }

      public override Int32 GetHashCode()
      {
         return (mId);
      }

      /// <summary>
      /// The difference gives the order; for example 3 against 7 gives -4.
      /// </summary>
      public int CompareTo(WorksetId other)
      {
         if (other == null)
            return (1);
         return (mId - other.mId);
      }

      public Object Clone()
      {
         return (new WorksetId(this));
      }
   }
}
