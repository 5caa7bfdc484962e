using System;
using System.IO;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Object that can write into a given Writer.
    /// </summary>
    public interface ISerializableData
    {
        /// <summary>
        /// Writers must emit exactly what deserialize consumes, so a reader can continue straight
        /// after it.
        /// </summary>
        void serialize(BinaryWriter writer);

        /// <summary>
        /// Deserialization assumes the reader points to the beginning
        /// of data written by a previous call to ISerializableData.serialize().
        /// After completion of this method, the reader will point to a location immediately
        /// after the data written by that method.
        /// </summary>
        void deserialize(BinaryReader reader);
    }
}
