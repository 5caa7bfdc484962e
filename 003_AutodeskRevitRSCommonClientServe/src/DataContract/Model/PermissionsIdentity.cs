/*
 * Names a permissions identity by a single GUID value. It offers two ways to get one: a fixed
 * identity and a freshly generated one. Comparison, equality, hashing and the binary form all use
 * that GUID.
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
	
   [DataContract (Name="PermissionsIdentity", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
	public class PermissionsIdentity : IComparable<PermissionsIdentity>, ISerializableData
	{
		[DataMember (Name="IdentityGuid")]
      private GUIDValue mIdentityGUID;

		public PermissionsIdentity()
		{
			// The default identity holds GUIDValue.Invalid.
			this.mIdentityGUID = GUIDValue.Invalid;
		}
		
		public PermissionsIdentity(GUIDValue identityGUID)
		{
			this.mIdentityGUID = identityGUID;
		}
		
		public GUIDValue IdentityGUID
		{
			get
			{
				return this.mIdentityGUID;
			}
		}

      public static PermissionsIdentity PermissionsIdentityFor2011
      {
         get
         {
            // Each read builds a new object from the same fixed GUID, so instances obtained here
            // match by Equals, not by reference.
            return new PermissionsIdentity (new GUIDValue (new Guid ("20112011-2011-2011-2011-201120112011")));
         }
      }

      public static PermissionsIdentity NewPermissionsIdentity
      {
         get
         {
            // Each read makes a new random GUID, so each read gives a different identity.
            return new PermissionsIdentity (new GUIDValue (Guid.NewGuid()));
         }
      }

		public int CompareTo (PermissionsIdentity otherPermsId)
		{
         if (otherPermsId == null)
         {
            return 1;
         }
			// Orders by GUID; a null other sorts first.
			return mIdentityGUID.CompareTo (otherPermsId.mIdentityGUID);
		}
      
		public override bool Equals(object obj)
		{
         var rhs = obj as PermissionsIdentity;
			return ((rhs != null) && mIdentityGUID.Equals (rhs.mIdentityGUID));
		}
      
		public override int GetHashCode()
		{
			return mIdentityGUID.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format ("PermissionsIdentity({0})", this.mIdentityGUID.ToString());
		}
		
		public virtual void serialize(BinaryWriter writer)
		{
			this.mIdentityGUID.serialize (writer);
		}

		public virtual void deserialize(BinaryReader reader)
		{
			// Overwrites the GUID in place; PermissionsTransactionId reads its identity through
			// this method.
			this.mIdentityGUID.deserialize (reader);
		}
	}
}
