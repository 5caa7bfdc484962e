using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    /// <summary>
    /// Endpoint behavior that only registers a client message inspector. The dispatch and
    /// validation hooks are empty.
    /// </summary>
    internal class AuthHeaderBehavior : IEndpointBehavior
    {

        /// <summary>
        /// Gets the message inspector.
        /// </summary>
        /// <value>
        /// The message inspector.
        /// </value>
        public IClientMessageInspector MsgInspector { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthHeaderBehavior" /> class.
        /// </summary>
        /// <param name="msgInspector">The message inspector.</param>
        public AuthHeaderBehavior(IClientMessageInspector msgInspector = null)
        {
            MsgInspector = msgInspector;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The default argument is null, so an instance built without an inspector would add
            // null here.
            clientRuntime.ClientMessageInspectors.Add(MsgInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion
    }
}
