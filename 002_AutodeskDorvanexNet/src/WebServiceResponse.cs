/*
 * Base for responses, holding new metadata per instance and the request that produced the
 * response, which InvokeAsync sets after unmarshalling.
 */
using System;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net
{
    [Serializable]
    public class WebServiceResponse
    {
        public WebServiceResponse()
        {
            Metadata = new WebServiceMessageMetadata();
        }

        public WebServiceMessageMetadata Metadata { get; private set; }
        public WebServiceRequest Request { get; set; }
    }
}
