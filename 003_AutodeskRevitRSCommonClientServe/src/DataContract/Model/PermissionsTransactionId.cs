/*
 * Identifies a permissions transaction by a permissions identity plus a transaction id. Sorting
 * goes by identity and then by transaction id, and equality requires both. Hashing uses the
 * identity alone, so equal values still hash alike. The binary form writes the identity and then
 * the transaction id.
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

   [DataContract (Name="PermissionsTransactionId", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
	public class PermissionsTransactionId : IComparable<PermissionsTransactionId>, ISerializableData
	{
		[DataMember (Name="PermsIdentity")]
      private PermissionsIdentity mPermsIdentity;
		[DataMember (Name="TransId")]
      private TransactionId mTransId;

		/// <summary>
		/// By default, pairs a new identity holding an invalid GUID with TransactionId.Invalid.
		/// </summary>
		public PermissionsTransactionId()
         : this (new PermissionsIdentity(), TransactionId.Invalid)
		{
		}

		public PermissionsTransactionId(PermissionsIdentity permsIdentity, TransactionId transId)
		{
			mPermsIdentity = permsIdentity;
			mTransId = transId;
		}

		public PermissionsIdentity PermssionsIdentity
		{
			get
			{
				return mPermsIdentity;
			}
		}

		public TransactionId TransactionId
		{
			get
			{
				return mTransId;
			}
		}

		public int CompareTo(PermissionsTransactionId otherPermsTransId)
		{
         if (otherPermsTransId == null)
         {
            return 1;
         }
			// A tie on identity falls through to the transaction id; a null other sorts first.
			var result = mPermsIdentity.CompareTo (otherPermsTransId.mPermsIdentity);
			if (result == 0)
			{
				result = mTransId.CompareTo (otherPermsTransId.mTransId);
			}	
			return result;
		}
      
		public override bool Equals(object obj)
		{
         var rhs = obj as PermissionsTransactionId;
			return ((rhs != null) && mPermsIdentity.Equals (rhs.mPermsIdentity) && mTransId.Equals (rhs.mTransId));
		}
      
		public override int GetHashCode()
		{
			// The identity alone is enough for the hash, because Equals also requires equal
			// identities.
			return mPermsIdentity.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format ("PermissionsTransactionId({0}, {1})", this.mPermsIdentity.ToString(), this.mTransId.ToString());
		}
		
		public virtual void serialize(BinaryWriter writer)
		{
			mPermsIdentity.serialize (writer);
			mTransId.serialize (writer);
		}

		public virtual void deserialize(BinaryReader reader)
		{
			// Reads into the existing identity object.
			mPermsIdentity.deserialize (reader);
         // Gives this object a new transaction id built from 0 before reading. That way the read
         // never writes into the value given to the constructor, such as TransactionId.Invalid.
         this.mTransId = new TransactionId (0);
			mTransId.deserialize (reader);
		}
	}
}
