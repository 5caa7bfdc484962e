using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates storage service request to retrieve multiple of project's model data
    /// into local files
    /// </summary>
    public class GetMultipleModelDataToFilesRequest : IGetMultipleModelDataToFilesRequest
    {
        /// <summary>
        /// The request starts with an empty Metadata dictionary but a null KeyPathMapping; the
        /// guard rejects a null or empty mapping, so callers must assign one with at least one
        /// entry.
        /// </summary>
        public GetMultipleModelDataToFilesRequest()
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
        /// The mapping between storage keys and local path for storing the result.
        /// Result dorectories MUST be created before this storage service is invoked.
        /// </summary>
        public IDictionary<string, string> KeyPathMapping { get; set; }

        /// <summary>
        /// Metadata relevant to storage. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
