using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates data necessary to identify project's model data targeted for deletion.
    /// </summary>
    public class DeleteModelDataRequest : IDeleteModelDataRequest
    {
        /// <summary>
        /// Metadata starts empty and is read-only as a reference. ProjectId and ModelId default to
        /// Guid.Empty, which the delete guard rejects, so both must be set explicitly.
        /// </summary>
        public DeleteModelDataRequest()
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
