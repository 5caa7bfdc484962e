using System;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Raised before a request is marshalled and sent.
    /// </summary>
    public class BeforeRequestEventArgs : EventArgs
    {
        public BeforeRequestEventArgs(IExecutionContext context, WebServiceRequest request)
        {
            Context = context;
            Request = request;
        }

        public IExecutionContext Context { get; }
        public WebServiceRequest Request { get; }
    }
}
