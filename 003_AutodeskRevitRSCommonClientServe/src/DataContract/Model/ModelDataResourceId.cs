/*
 * Identifies a model data resource by a type and an unsigned number, written to binary as an Int32
 * type code followed by a UInt32. Comparison goes by type and then by number. Equals, the hash and
 * the == operators use both fields. CreateNonElementResourceId builds ids whose number is always 0
 * and rejects ElementStream and SteelIncrementStream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Identifies a model data resource by its type and number.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelDataResourceId : ISerializableData, IComparable<ModelDataResourceId>
    {
        [DataMember(Name = "ResourceType")]
        public ModelDataResourceType ResourceType { get; private set; }

        [DataMember(Name = "ResourceNumber")]
        public uint ResourceNumber { get; private set; }

        /// <summary>
        /// Leaves the type at the enum's default and the number at 0 until deserialize or the
        /// setters fill them.
        /// </summary>
        public ModelDataResourceId()
        {}

        public ModelDataResourceId(ModelDataResourceType type, uint number)
        {
          ResourceType = type;
          ResourceNumber = number;
        }

        public virtual void serialize(BinaryWriter writer)
        {
          // The enum is cast to int so it takes four bytes, and deserialize casts the Int32 back.
          // An integer that matches no named member still converts without error.
          writer.Write((int)ResourceType);
          writer.Write(ResourceNumber);
        }

        public virtual void deserialize(BinaryReader reader)
        {
          ResourceType = (ModelDataResourceType)reader.ReadInt32();
          ResourceNumber = reader.ReadUInt32();
        }

        /// <summary>
        /// Implemented comparison operator for ModelDataResourceId.
        /// </summary>
        /// <param name="other">Other ModelDataResourceId to compare.</param>
        /// <returns>Comparison result.</returns>
        public virtual int CompareTo(ModelDataResourceId other)
        {
            if (other == null) return 1;

            // The type decides first, and the numbers are compared only when the types are equal.
            // So the type with the lower underlying value sorts first whatever the numbers are.
            int compareResult = ResourceType.CompareTo(other.ResourceType);
            if (compareResult == 0)
            {
              compareResult = ResourceNumber.CompareTo(other.ResourceNumber);
            }
            return compareResult;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ModelDataResourceId;
            if (other != null)
            {
                if (ResourceType.Equals(other.ResourceType))
                {
                    return ResourceNumber.Equals(other.ResourceNumber);
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Example: type value 2 and number 5 give 2 * 99 + 5 = 203. Under the default
            // unchecked arithmetic, numbers above int.MaxValue turn negative in the cast.
            return ((int)ResourceType * 99 + (int)ResourceNumber);
        }

        public override string ToString()
        {
            return String.Format("ModelResourceId(type={0}, number={1})", ResourceType.ToString(), ResourceNumber);
        }

        /// <summary>
        /// ReferenceEquals covers both-null and same-instance. The casts to object keep the null
        /// checks from calling this operator again.
        /// </summary>
        public static bool operator ==(ModelDataResourceId resId1, ModelDataResourceId resId2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(resId1, resId2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)resId1 == null) || ((object)resId2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            return resId1.Equals(resId2);
        }

        public static bool operator !=(ModelDataResourceId resId1, ModelDataResourceId resId2)
        {
            return !(resId1 == resId2);
        }

        /// <summary>
        /// The number is always 0, so every id built here for a given type equals every other one
        /// built for that type.
        /// </summary>
        public static ModelDataResourceId CreateNonElementResourceId(ModelDataResourceType type)
        {
            if ((ModelDataResourceType.ElementStream == type) || (ModelDataResourceType.SteelIncrementStream == type))
            {
                // The message names the enum type and the value, for example
                // "ModelDataResourceType = ElementStream is not a non-element resource."
                throw new ArgumentException(type.GetType().Name + " = " + type.ToString() + " is not a non-element resource.");
            }

            return new ModelDataResourceId(type, 0);
        }
    }
}
