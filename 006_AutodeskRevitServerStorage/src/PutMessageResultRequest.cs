using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates data necessary to put a new or updated message result.
    /// </summary>
    public class PutMessageResultRequest : IPutMessageResultRequest
    {
        /// <summary>
        /// Metadata always starts empty and cannot be replaced. The guard checks only that
        /// RequestId parses as a Guid, so KeyPath and Json may still be null here.
        /// </summary>
        public PutMessageResultRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Request ID
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Storage path for the stored message
        /// </summary>
        public string KeyPath { get; set; }

        /// <summary>
        /// Json content that contains the request result
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Metadata relevant to storage of message. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
