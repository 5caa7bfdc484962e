using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Encapsulates data necessary to get an earlier message result.
    /// </summary>
    public class GetMessageResultRequest : IGetMessageResultRequest
    {
        /// <summary>
        /// Metadata is created here and its setter is private, so callers fill the existing
        /// dictionary and it is never null for a request made with this constructor.
        /// </summary>
        public GetMessageResultRequest()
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
        /// Metadata relevant to storage of message. Some known metadata tags are found in
        /// <see cref="MetadataTags"/> 
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
