using System;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// A response of a REST service.
    /// </summary>
    [Serializable]
    public class RestServiceResponse : WebServiceResponse
    {
        /// <summary>
        /// The error body of a failed call, when the service sent one.
        /// </summary>
        public ErrorResponse Error { get; set; }
    }
}
