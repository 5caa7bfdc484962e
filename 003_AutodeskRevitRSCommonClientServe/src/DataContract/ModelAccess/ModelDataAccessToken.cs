using System;
using System.IO;
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   /// <summary>
   ///   Short-lived token defining time bound access to the model data
   /// </summary>
   [DataContract(Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class ModelDataAccessToken : ISerializableData, IComparable<ModelDataAccessToken>
   {
      /// <summary>
      ///  Very special ModelDataAccessToken instance - semantically a constant that
      ///   indicates to the caller that there is no sence in checking if the data has changed:
      ///   in other words, there IS no-update instance.
      /// 
      ///   NOTE The guid can't be simply zero: it must be different, unique even from the invalid
      ///   model data access tokens
      /// </summary>
      public static readonly ModelDataAccessToken ModelDataAccessNoUpdateToken =
         new ModelDataAccessToken(new GUIDValue(new global::System.Guid("00000000-0000-0000-0000-000000000001")),
                                  new EpisodeGuid(new GUIDValue(new global::System.Guid("00000000-0000-0000-0000-000000000001"))));

      /// <summary>
      ///   A value used to generate access tokens.
      /// </summary>
      [DataMember(Name = "AccessGuid")]
      public GUIDValue AccessGuid { get; private set; }
      /// <summary>
      ///   The Creation date of the token.
      /// </summary>
      [DataMember(Name = "CreationDate")]
      public EpisodeGuid CreationDate { get; private set; }


      /// <summary>
      ///   Default constructor.
      /// </summary>
      public ModelDataAccessToken()
      {
      }

      /// <summary>
      ///   Parameterized constructor.
      /// </summary>
      /// <param name="guid">A unique guid used to generate a unique access token.</param>
      /// <param name="creationDate">The Creation date of the token.</param>
      public ModelDataAccessToken(GUIDValue guid, EpisodeGuid creationDate)
      {
         AccessGuid = guid;
         CreationDate = creationDate;
      }

      /// <summary>
      ///   Copy constructor
      /// </summary>
      /// <param name="other">Original object to be copied.</param>
      public ModelDataAccessToken(ModelDataAccessToken other)
      {
         AccessGuid = other.AccessGuid;
         CreationDate = other.CreationDate;
      }

      public override String ToString()
      {
         return ("ModelDataAccessToken" + AccessGuid.ToString());
      }

      /// <summary>
      /// Only the access GUID goes into binary form; CreationDate is not included and keeps its
      /// prior value after deserialize.
      /// </summary>
      public virtual void serialize(BinaryWriter writer)
      {
         AccessGuid.serialize(writer);
      }

      public virtual void deserialize(BinaryReader reader)
      {
         // AccessGuid is a struct property: read into a copy, then store it back.
         var accessGuid = AccessGuid;
         accessGuid.deserialize(reader);
         AccessGuid = accessGuid;
      }

      /// <summary>
      /// Identity, ordering and hashing use only the access GUID, so two tokens with different
      /// creation dates but the same GUID are equal.
      /// </summary>
      public virtual int CompareTo(ModelDataAccessToken other)
      {
         if (other == null)
            return (1);

         return (AccessGuid.CompareTo(other.AccessGuid));
      }

      public override Boolean Equals(global::System.Object obj)
      {
         ModelDataAccessToken other = obj as ModelDataAccessToken;
         return ((other != null) ? (AccessGuid.Equals(other.AccessGuid)) : false);
      }

      public override Int32 GetHashCode()
      {
         return (AccessGuid.GetHashCode());
      }
   }
}
