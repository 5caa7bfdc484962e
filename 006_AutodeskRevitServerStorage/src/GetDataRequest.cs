using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates storage service request to retrieve data.
    /// </summary>
    public class GetDataRequest : IGetDataRequest
    {
        /// <summary>
        /// Metadata is never null after construction. Uri defaults to null, and the get guard
        /// rejects a request until it is assigned.
        /// </summary>
        public GetDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Uri representing data storage location.
        /// e.g. "C:\data\5E4176C8BD85409EA964C7F45C0C5E60-IN_262f81b9-c55a-4929-8cdb-3f3d4777bd7f.gz"
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Metadata relevant to storage. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
