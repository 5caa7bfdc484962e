using System;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Raised once a response has been unmarshalled.
    /// </summary>
    public class AfterResponseEventArgs : EventArgs
    {
        public AfterResponseEventArgs(IExecutionContext context, WebServiceResponse response)
        {
            Context = context;
            Response = response;
        }

        public IExecutionContext Context { get; }
        public WebServiceResponse Response { get; }
    }
}
