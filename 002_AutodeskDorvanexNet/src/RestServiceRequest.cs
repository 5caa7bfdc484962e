using System;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// A request to a REST service.
    /// </summary>
    [Serializable]
    public abstract class RestServiceRequest : WebServiceRequest
    {
    }
}
