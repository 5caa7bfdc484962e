using System;
using Autodesk.Dorvanex.Caching;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// A client of one web service.
    /// </summary>
    public interface IWebServiceClient
    {
        IExecutionContext Context { get; }
        IObjectCache ObjectCache { get; set; }
        event EventHandler<BeforeRequestEventArgs> BeforeRequest;
        event EventHandler<AfterResponseEventArgs> AfterResponse;
    }
}
