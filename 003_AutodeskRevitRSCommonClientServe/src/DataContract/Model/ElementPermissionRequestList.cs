/*
 * A list of ElementPermissionRequest entries, marked as a JSON array and a collection data
 * contract, that clones each entry whenever it copies requests in.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    [JsonArray]
    [CollectionDataContract(Name = "ElementPermissionRequestList", Namespace = ModelConst.mDataContractNamespace)]
    public class ElementPermissionRequestList : List<ElementPermissionRequest>, global::System.ICloneable
    {
        public ElementPermissionRequestList()
        {
        }

        /// <summary>
        /// Each request is cloned on the way in, so the list holds new request objects rather than
        /// the caller's. A null element in requests throws NullReferenceException.
        /// </summary>
        public ElementPermissionRequestList(IEnumerable<ElementPermissionRequest> requests)
        {
            foreach( var req in requests )
            {
                Add(req.Clone() as ElementPermissionRequest);
            }
        }

        /// <summary>
        /// Clones every entry as well, so the copy and the original share no request objects.
        /// </summary>
        public object Clone()
        {
            var other = new ElementPermissionRequestList();
            foreach( var req in this )
            {
                other.Add(req.Clone() as ElementPermissionRequest);
            }
            return other;
        }
    }
}
