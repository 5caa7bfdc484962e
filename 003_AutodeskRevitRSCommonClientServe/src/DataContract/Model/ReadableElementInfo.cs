using System.IO;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// What a request carries about an element that its requester may read.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ReadableElementInfo : ISerializableData
    {
        public void serialize(BinaryWriter writer)
        {
        }

        public void deserialize(BinaryReader reader)
        {
        }
    }
}
