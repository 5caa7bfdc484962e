/*
 * Wraps an int element id as a value type. It has an invalid marker of -1, a binary form of one
 * 32-bit integer, and an ordering by the raw number.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.IO;
   using global::System.Linq;
   using global::System.Collections.Generic;

   using global::System.Runtime.Serialization;

	[DataContract (Name="OriginalElementId", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public struct OriginalElementId : ISerializableData, IComparable<OriginalElementId>
	{
		[DataMember (Name="Id")]
      private int mId;

      /// <summary>
      /// Any negative id fails isValid, not only this one.
      /// </summary>
      public const int invalidId = -1;

      public const int firstId = 0;

		static OriginalElementId sInvalid = new OriginalElementId (invalidId);

		public OriginalElementId (int id)
		{
			mId = id;
		}

		public static OriginalElementId Invalid
		{
			get
			{
            return sInvalid;
			}
		}

		public int asInteger()
		{
			return mId;
		}
		
		public bool isValid()
		{
			// Zero counts as valid, so default(OriginalElementId), whose id is 0, equals firstId
			// rather than Invalid.
			return mId >= 0;
		}
		
		public override string ToString()
		{
         // No separator is added: id 7 prints as OriginalElementId7.
         return "OriginalElementId" + mId.ToString();
		}

      public void serialize(BinaryWriter writer)
      {
         writer.Write(mId);
      }

      public void deserialize(BinaryReader reader)
      {
         mId = reader.ReadInt32();
      }
	
		public override bool Equals(object obj)
		{
         if (obj is OriginalElementId)
         {
            OriginalElementId id = (OriginalElementId)obj;
            return mId.Equals(id.mId);    
         }
         return false;
		}

		public override int GetHashCode()
		{
			return mId;
		}

		public int CompareTo(OriginalElementId other)
		{
			// Returns the plain difference: ids 5 and 3 give 2, and the sign gives the order.
			return (mId - other.mId);
		}
	}
}
