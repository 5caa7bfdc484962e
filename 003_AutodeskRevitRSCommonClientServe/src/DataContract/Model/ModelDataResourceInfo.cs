/*
 * Ties a resource id to a revision number and a settable file name. The binary form holds only the
 * id followed by the revision as a UInt32. The file name is a data member but takes no part in the
 * binary form, ordering, equality or the hash. Ordering goes by resource id and then by revision.
 */
using System;
using System.IO;

using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Used to identify a resource with a specific revision, along with other information
    /// about the resource.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelDataResourceInfo : ISerializableData, IComparable<ModelDataResourceInfo>
    {
        [DataMember(Name = "ResourceId")]
        public ModelDataResourceId ResourceId { get; private set; }

        [DataMember(Name = "Revision")]
        public uint Revision { get; private set; }

        [DataMember(Name = "ResourceFileName")]
        public string ResourceFileName { get; set; }

        /// <summary>
        /// Leaves ResourceId null, so serialize, Equals, GetHashCode and CompareTo against a
        /// non-null other throw NullReferenceException until ResourceId is set.
        /// </summary>
        public ModelDataResourceInfo() {}

        public ModelDataResourceInfo(ModelDataResourceId resId, uint revision)
        {
          ResourceId = resId;
          Revision = revision;
        }

        public virtual void serialize(BinaryWriter writer)
        {
          // Uses the existing ResourceId object; deserialize reads into a new one.
          ResourceId.serialize(writer);
          writer.Write(Revision);
        }

        public virtual void deserialize(BinaryReader reader)
        {
          // A fresh id object is created before reading, since the current one may be null after
          // the parameterless constructor.
          ResourceId = new ModelDataResourceId();
          ResourceId.deserialize(reader);
          Revision = reader.ReadUInt32();
        }

        /// <summary>
        /// Implemented comparison operator for ModelDataResourceInfo.
        /// </summary>
        /// <param name="other">Other ModelDataResourceInfo to compare.</param>
        /// <returns>Comparison result.</returns>
        public virtual int CompareTo(ModelDataResourceInfo other)
        {
            if (other == null) return 1;

            // Example: two infos for the same resource id fall through to the revisions, so
            // revision 3 sorts before revision 4.
            int compareResult = ResourceId.CompareTo(other.ResourceId);
            if (compareResult == 0)
            {
              compareResult = Revision.CompareTo(other.Revision);
            }
            return compareResult;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ModelDataResourceInfo;
            return other != null &&
                   ResourceId.Equals(other.ResourceId) &&
                   Revision.Equals(other.Revision);
        }

        public override int GetHashCode()
        {
            // Only the id is hashed, so infos differing only in revision share a hash while Equals
            // still tells them apart.
            return ResourceId.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("ModelDataResourceInfo({0}, Revision={1})", ResourceId.ToString(), Revision);
        }
    }
}
