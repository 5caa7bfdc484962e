/*
 * Groups pairs of resource info and metadata under model version keys, in a dictionary sorted on
 * those keys. It can flatten all the groups into one list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    [JsonArray]
    [CollectionDataContract(Name           = "ModelDataResourceMap",
                            KeyName        = "VersionNumberCheckSum",
                            ValueName      = "ModelDataResourceInfoAndMetaData",
                            ItemName       = "ModelDataResourceInfoAndMetaData",
                            Namespace      = ModelConst.mDataContractNamespace)]
    public class ModelDataResourceMap : SortedDictionary<ModelVersion, ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>>
    {
        public ModelDataResourceMap()
        { }

        /// <summary>
        /// Converts this map to a list.
        /// </summary>
        public IList<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> convertToModelDataResourceList()
        {
          // Walks the values in the map's key order, so each version's pairs appear in turn, each
          // group in its own collection's enumeration order. An empty map gives an empty list, and
          // a null collection value makes AddRange throw ArgumentNullException.
          List<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> ret = new List<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>();
          foreach (var kpList in this.Values)
          {
            ret.AddRange(kpList);
          }
          return ret;
        }
    }
}
