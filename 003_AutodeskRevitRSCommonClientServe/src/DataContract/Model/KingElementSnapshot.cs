/*
 * Records a king element permission id together with an element id, cloning both on construction.
 * It can travel as a data contract or through serialize and deserialize, which handle the
 * permission id first and the element id second. Ordering goes by permission id and then by
 * element id. Hashing uses the permission id alone, while Equals checks both.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class KingElementSnapshot : IComparable<KingElementSnapshot>, ISerializableData
    {
        /// <summary>
        /// Both arguments are cloned, so the snapshot holds its own objects. Passing null for
        /// either throws NullReferenceException.
        /// </summary>
        public KingElementSnapshot(ElementPermissionId kingElementPermId,
                                   ElementId          elementId)
        {
            mElementPermId = kingElementPermId.Clone() as ElementPermissionId;
            mElementId = elementId.Clone() as ElementId;
        }

        /// <summary>
        /// When only the permission id is given, the element id falls back to a default-constructed
        /// ElementId.
        /// </summary>
        public KingElementSnapshot(ElementPermissionId kingElementPermId)
        {
            mElementPermId = kingElementPermId.Clone() as ElementPermissionId;
            mElementId = new ElementId();
        }

        /// <summary>
        /// Creates both members so that deserialize, which reads into them in place, has objects to
        /// fill.
        /// </summary>
        public KingElementSnapshot()
        {
            mElementPermId = new ElementPermissionId();
            mElementId = new ElementId();
        }

        /// <summary>
        /// Returns the stored object itself, not a copy.
        /// </summary>
        public ElementPermissionId KingElementPermId
        {
          get { return mElementPermId; }
        }

        public ElementId ElementId
        {
          get { return mElementId; }
        }

        public override string ToString()
        {
            return String.Format("KingElementSnapshot({0},{1})",
                                 mElementPermId.ToString(),
                                 mElementId.ToString());
        }

        /// <summary>
        /// Implemented comparison operator for KingElementSnapshot.
        /// </summary>
        /// <param name="other">Other KingElementSnapshot to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(KingElementSnapshot other)
        {
            if (other == null) return 1;
            // When the permission ids differ, they alone decide the order. Only equal permission
            // ids fall through to comparing the element ids.
            var firstTokenCompare = mElementPermId.CompareTo(other.mElementPermId);
            if (firstTokenCompare == 0)
            {
                firstTokenCompare = mElementId.CompareTo(other.mElementId);
            }
            return firstTokenCompare;
        }

        public override bool Equals(object obj)
        {
            var other = obj as KingElementSnapshot;
            return other != null &&
                   mElementPermId.Equals(other.mElementPermId) &&
                   mElementId.Equals(other.mElementId);
        }

        public override int GetHashCode()
        {
            // Uses only the permission id, which Equals also requires to match.
            return mElementPermId.GetHashCode();
        }

        public void serialize(BinaryWriter writer)
        {
            // Must stay in the same order as deserialize, since the stream has no markers between
            // the two fields.
            mElementPermId.serialize(writer);
            mElementId.serialize(writer);
        }

        public void deserialize(BinaryReader reader)
        {
            mElementPermId.deserialize(reader);
            mElementId.deserialize(reader);
        }

        [DataMember(Name = "KingElementPermId")]
        private ElementPermissionId mElementPermId;
        
        [DataMember(Name = "ElementId")]
        private ElementId mElementId;
    }
}
