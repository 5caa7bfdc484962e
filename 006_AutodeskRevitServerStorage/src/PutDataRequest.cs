using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates data necessary to create a new or update existing binary data.
    /// </summary>
    public class PutDataRequest : IPutDataRequest
    {
        /// <summary>
        /// Create empty request object.
        /// </summary>
        public PutDataRequest() : this(null)
        {
        }

        /// <summary>
        /// Create request object using the metadata passed in. 
        /// </summary>
        /// <param name="metadata">Metadata to use in building <see cref="PutDataRequest"/> object.</param>
        internal PutDataRequest(IDictionary<string, object> metadata)
        {
            // A supplied dictionary is stored by reference, not copied, so later changes made by
            // the caller show up in this request.
            if (metadata != null)
            {
                Metadata = metadata;
            }
            else
            {
                Metadata = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Storage key for the data.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Content type and version for the data.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Metadata relevant to storage. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
