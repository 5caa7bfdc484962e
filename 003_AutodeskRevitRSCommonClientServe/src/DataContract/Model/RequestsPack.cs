using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The open element permission requests, with what each requested element lets its requester
    /// read.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class RequestsPack : ISerializableData
    {
        [DataMember(Name = "Requests")]
        public List<ElementPermissionRequest> Requests { get; set; } = new List<ElementPermissionRequest>();

        [DataMember(Name = "ReadableElementInfoMap")]
        public Dictionary<ElementPermissionId, ReadableElementInfo> ReadableElementInfoMap { get; set; } = new Dictionary<ElementPermissionId, ReadableElementInfo>();

        public void serialize(BinaryWriter writer)
        {
            // The layout is the request count and requests, then the map count and the key/value
            // pairs. The deserialize method reads them in this order.
            writer.Write(Requests.Count);
            foreach (var request in Requests)
            {
                request.serialize(writer);
            }
            writer.Write(ReadableElementInfoMap.Count);
            // Dictionary order is not defined, so two equal maps may be written in different pair
            // order.
            foreach (var pair in ReadableElementInfoMap)
            {
                pair.Key.serialize(writer);
                pair.Value.serialize(writer);
            }
        }

        public void deserialize(BinaryReader reader)
        {
            // The lists are replaced rather than appended to, so earlier contents are dropped.
            Requests = new List<ElementPermissionRequest>();
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var request = new ElementPermissionRequest();
                request.deserialize(reader);
                Requests.Add(request);
            }
            ReadableElementInfoMap = new Dictionary<ElementPermissionId, ReadableElementInfo>();
            // A zero or negative count reads no entries.
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var id = new ElementPermissionId();
                id.deserialize(reader);
                var info = new ReadableElementInfo();
                info.deserialize(reader);
                // Add throws ArgumentException when the stream holds a key equal to one already
                // read.
                ReadableElementInfoMap.Add(id, info);
            }
        }
    }
}
