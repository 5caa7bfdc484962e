using System;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The EpisodeGuid class serves as the unquie identifier for a specific episode of this model.
    /// This is used in the application to identify which episode is needed.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class EpisodeGuid : ISerializableData, IComparable<EpisodeGuid>
    {
        /// <summary>
        /// The member of construction. 
        /// </summary>
        private const string mLabel = "EpisodeGuid";

        /// <summary>
        /// Gets the GUID value of the episode GUID. 
        /// </summary>
        [DataMember(Name = "GUIDValue")]
        public GUIDValue GUIDValue { get; private set; }

        /// <summary>
        /// The default constructor. 
        /// </summary>
        public EpisodeGuid()
        {
        }

        /// <summary>
        /// The constructor with the GUID parameter.
        /// </summary>
        /// <param name="guid">The value of the episode guid.</param>
        public EpisodeGuid(GUIDValue guid)
        {
            GUIDValue = guid;
        }

        /// <summary>
        /// The constructor with the episode guid string.
        /// </summary>
        /// <param name="episodeGuidString">The value of the episode guid.</param>
        public EpisodeGuid(string episodeGuidString)
        {
            if (string.IsNullOrWhiteSpace(episodeGuidString))
            {
                throw new ArgumentNullException("episodeGuid");
            }
            // The input must start with the label that ToString writes; that many characters are
            // cut off without checking them. For example, a 12-character string such as
            // "EpisodeGuidX" leaves only "X" to be parsed as the GUID, and a string shorter than
            // the label throws ArgumentOutOfRangeException.
            GUIDValue = new GUIDValue(episodeGuidString.Remove(0, Label.Length));
        }

        /// <summary>
        /// Gets the static invalid episode GUID.
        /// </summary>
        public static EpisodeGuid Invalid
        {
            get { return sInvalid; }
        }

        /// <summary>
        /// Converts the EpisodeGuid to an array of characters.
        /// </summary>
        public override string ToString()
        {
            // The output is the label followed by the GUID text, which the string constructor
            // accepts back.
            return Label + GUIDValue.ToString();
        }

        /// <summary>
        /// Serialize function, used to serialize themselves.
        /// </summary>
        /// <param name="writer">The stream where to write.</param>
        public virtual void serialize(BinaryWriter writer)
        {
            GUIDValue.serialize(writer);
        }

        /// <summary>
        /// Deserialize function, used to deserialize themselves.
        /// </summary>
        /// <param name="reader">The stream where to read.</param>
        public virtual void deserialize(BinaryReader reader)
        {
            // GUIDValue is a struct, so the property returns a copy; the copy is filled and then
            // stored back, otherwise the value read would be lost.
            var guid = GUIDValue;
            guid.deserialize(reader);
            GUIDValue = guid;
        }

        /// <summary>
        /// Implemented comparison operator for EpisodeGuid.
        /// </summary>
        /// <param name="other">Other EpisodeGuid to compare.</param>
        /// <returns>Comparison result.</returns>
        public virtual int CompareTo(EpisodeGuid other)
        {
            if (other == null) return 1;
            return GUIDValue.CompareTo(other.GUIDValue);
        }

        public override bool Equals(object obj)
        {
            var other = obj as EpisodeGuid;
            if (other != null)
            {
                return GUIDValue.Equals(other.GUIDValue);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hash and equality both use only the GUID, so they agree.
            return GUIDValue.GetHashCode();
        }

        private static string Label
        {
            get { return mLabel; }
        }

        /// <summary>
        /// A static variable that represents the invalid episode GUID.
        /// </summary>
        private static EpisodeGuid sInvalid = new EpisodeGuid(new GUIDValue(global::System.Guid.Empty));
    }
}
