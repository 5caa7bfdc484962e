using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// A request before it becomes an HttpRequestMessage: what marshallers fill and signers sign.
    /// </summary>
    public interface IRequestMetadata
    {
        HttpContent Content { get; set; }
        Uri Endpoint { get; set; }
        IDictionary<string, string> Headers { get; }
        IDictionary<string, string> ContentHeaders { get; }
        HttpMethod Method { get; set; }
        IDictionary<string, HashSet<string>> Parameters { get; }
        string Path { get; set; }
        IList<string> PathComponents { get; }
        Uri RequestUri { get; }
    }
}
