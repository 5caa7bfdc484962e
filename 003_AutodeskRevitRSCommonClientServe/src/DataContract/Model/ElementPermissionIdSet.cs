using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A collection of ElementPermissionIds.
    /// </summary>
    [JsonArray]
    [CollectionDataContract(Name = "ElementPermissionIdSet", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class ElementPermissionIdSet : SortedSet<ElementPermissionId>, ISerializableData
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ElementPermissionIdSet()
        {
        }

        /// <summary>
        /// Constructs a new element permission set from an existing one. 
        /// </summary>
        public ElementPermissionIdSet(IEnumerable<ElementPermissionId> ids)
        {
            // The set keeps order by ElementPermissionId.CompareTo; duplicates are dropped without
            // error.
            foreach (ElementPermissionId id in ids)
            {   Add(id);   }
        }


        /// <summary>
        /// Turns the object into its string form.
        /// </summary>
        /// <returns>The string form.</returns>
        public override string ToString()
        {
            // Example output: ElementPermissionIdSet (Count=2) (a, b).
            StringBuilder builder =
                new StringBuilder(String.Format("ElementPermissionIdSet (Count={0}) (", Count));
            foreach (ElementPermissionId elemPermId in this)
            {
                builder.Append(elemPermId.ToString()).Append(", ");
            }
            // Removes the trailing comma and space left by the last item.
            if (Count > 0)
            {
                builder.Remove(builder.Length - 2, 2);
            }
            return builder.Append(")").ToString();
        }

        #region ISerializableData Members
        
        /// <summary>
        /// Serializes this object using a binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void serialize(BinaryWriter writer)
        {
            // The count goes first so that deserialize knows how many items to read.
            int count = Count;
            writer.Write(count);
                  
            // Items are written in sorted order.
            foreach (ElementPermissionId id in this)
            {
               id.serialize(writer);
            }
        }

        /// <summary>
        /// Deserializes this object using a binary reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void deserialize(BinaryReader reader)
        {
            // Starts empty so old items are never mixed with read ones.
            Clear();
            try
            {
                // A negative count reads nothing and leaves the set empty.
                int count = reader.ReadInt32();
                for (int ii = 0; ii < count; ii++)
                {
                    ElementPermissionId id = new ElementPermissionId();
                    id.deserialize(reader);
                    // Items equal to one already read are dropped by the set.
                    Add(id);
                }
            }
            catch (Exception)
            {
                // On a read failure the set is left empty rather than half filled, and the error
                // still reaches the caller.
                Clear();
                throw;
            }
        }
        #endregion
    }
}
