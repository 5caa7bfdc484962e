using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates storage service request to retrieve project's model data.
    /// </summary>
    public class GetModelDataRequest : IGetModelDataRequest
    {
        /// <summary>
        /// Metadata always starts empty. The default Guid.Empty IDs and the null Key all fail
        /// validation, so all three must be set before the request is used.
        /// </summary>
        public GetModelDataRequest()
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
        /// Metadata relevant to storage. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
