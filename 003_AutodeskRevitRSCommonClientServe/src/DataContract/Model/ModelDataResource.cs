/*
 * Describes one resource of a model as a mutable record: a typed id plus revision, name, version,
 * write action, a resource object string and a size. It travels in two ways. As a data contract,
 * it uses the DataMember names. By hand, serialize and deserialize write and read the fields in
 * one fixed order. Sorting goes by Id alone, while Equals checks every field, so two resources can
 * sort as equal yet not be Equal.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Collections.Generic;
   using global::System.Diagnostics;
   using global::System.Runtime.Serialization;
   using global::System.IO;

   [DataContract(Name="ModelDataResource", Namespace="http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Model")]
   public class ModelDataResource : ISerializableData, IComparable<ModelDataResource>, ICloneable
   {
      [DataMember(Name="Id")]
      public ModelDataResourceId Id
      {
         get;
         set;
      }

      [DataMember(Name="Revision")]
      public int Revision
      {
         get;
         set;
      }
      
      [DataMember(Name="Name")]
      public string Name
      {
         get;
         set;
      }

      [DataMember(Name="Version")]
      public int Version
      {
         get;
         set;
      }

      [DataMember(Name="Operation")]
      public ModelDataResourceWriteAction Operation
      {
         get;
         set;
      }

      [DataMember(Name="ResourceObject")]
      public string ResourceObject
      {
         get;
         set;
      }

      [DataMember(Name="Size")]
      public Int64 Size
      {
         get;
         set;
      }

      /// <summary>
      /// Sets every field to an empty or zero value, with Add as the action, so Id is never null
      /// and deserialize can read straight into it.
      /// </summary>
      public ModelDataResource ()
      {
         Id = new ModelDataResourceId ();
         Revision = 0;
         Name = "";
         Version = 0;
         Operation = ModelDataResourceWriteAction.Add;
         ResourceObject = "";
         Size = 0;
      }

      public ModelDataResource (ModelDataResourceId id, int revision, string name, int version, ModelDataResourceWriteAction operation, string resourceObject, Int64 size)
      {
         // Builds a new id from the caller's type and number, so later changes to the caller's id
         // object do not reach this resource.
         Id = new ModelDataResourceId (id.ResourceType, id.ResourceNumber);
         Revision = revision;
         Name = name.Clone() as string;
         Version = version;
         Operation = operation;
         ResourceObject = resourceObject.Clone() as string;
         Size = size;
      }

      public ModelDataResource (ModelDataResource rhs)
      {
         Id = new ModelDataResourceId (rhs.Id.ResourceType, rhs.Id.ResourceNumber);
         Revision = rhs.Revision;
         Name = (rhs.Name.Clone() as string);
         Version = rhs.Version;
         Operation = rhs.Operation;
         ResourceObject = (rhs.ResourceObject.Clone() as string);
         Size = (Int64)rhs.Size;
      }

      public virtual void serialize(BinaryWriter writer)
      {
         // This order is the binary format: deserialize reads the same seven fields in the same
         // order, so adding or moving a field means changing both methods. Operation is written as
         // its int value.
         Id.serialize (writer);
         writer.Write (Revision);
         writer.Write (Name);
         writer.Write (Version);
         writer.Write ((int)Operation);
         writer.Write (ResourceObject);
         writer.Write (Size);
      }

      public virtual void deserialize(BinaryReader reader)
      {
         // Reads into the existing Id object, which every constructor creates, then overwrites the
         // remaining fields.
         Id.deserialize (reader);
         Revision = reader.ReadInt32();
         Name = reader.ReadString();
         Version = reader.ReadInt32();
         Operation = (ModelDataResourceWriteAction)reader.ReadInt32();
         ResourceObject = reader.ReadString ();
         Size = reader.ReadInt64();
      }

      public virtual int CompareTo(ModelDataResource rhs)
      {
         // A null rhs, or one without an Id, sorts before this resource, so the result is 1.
         if (rhs == null || rhs.Id == null)
         {
            return 1;
         }
         else
         {
            return Id.CompareTo (rhs.Id);
         }
      }

      public override bool Equals(object obj)
      {
         var rhs = (obj as ModelDataResource);
         // Name and ResourceObject match ignoring case under the current culture, so "Wall" and
         // "WALL" are equal; all other fields must match exactly.
         return ((rhs != null) &&
            Id.Equals (rhs.Id) &&
            Revision == rhs.Revision &&
            Name.Equals (rhs.Name, StringComparison.CurrentCultureIgnoreCase) &&
            Version == rhs.Version &&
            Operation == rhs.Operation &&
            ResourceObject.Equals (rhs.ResourceObject, StringComparison.CurrentCultureIgnoreCase) &&
            Size == rhs.Size);
      }

      public override int GetHashCode()
      {
         // Hashing by Id alone keeps equal resources on equal hashes, since Equals also requires
         // equal Ids.
         return Id.GetHashCode();
      }

      public virtual object Clone ()
      {
         return new ModelDataResource (this);
      }
   }
}
