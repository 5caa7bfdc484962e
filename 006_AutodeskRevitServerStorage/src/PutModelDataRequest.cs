using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates data necessary to create a new or update existing model data for a project.
    /// </summary>
    public class PutModelDataRequest : IPutModelDataRequest
    {
        /// <summary>
        /// Metadata always starts empty. Validation needs a non-blank Key and ContentType and both
        /// IDs set to non-empty Guids.
        /// </summary>
        public PutModelDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Storage ID for the project.
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Storage ID for the model.
        /// </summary>
        public Guid ModelId { get; set; }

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
