using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Class for holding metadata about a specific model data resource.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelDataResourceMetadata
    {
        /// <summary>
        /// Size in bytes of the stored resource, carried only as metadata.
        /// </summary>
        [DataMember(Name = "ResourceSize")]
        public ulong ResourceSize { get; private set; }

        public ModelDataResourceMetadata() { }

        public ModelDataResourceMetadata(ulong resourceSize)
        {
          ResourceSize = resourceSize;
        }
    }
}
