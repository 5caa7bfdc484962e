using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates storage service request to delete stored binary data.
    /// </summary>
    public class DeleteDataRequest : IDeleteDataRequest
    {
        /// <summary>
        /// Metadata is created up front and cannot be reassigned. Uri stays null until set, and the
        /// delete guard throws ArgumentNullException in that case.
        /// </summary>
        public DeleteDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Uri representing the data location. 
        /// e.g. "C:\data\5E4176C8BD85409EA964C7F45C0C5E60\IN_262f81b9-c55a-4929-8cdb-3f3d4777bd7f.gz"
        /// Note: When storage service return an Uri object which represents a parent folder
        /// ("Directory" kind of Uri), DeleteDataRequest should also use the parent folder Uri.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Metadata relevant to storage. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
