/*
 * Endpoint behavior that registers a single parameter inspector on every client operation, so its
 * BeforeCall and AfterCall run around each outgoing call. The binding, dispatch and validation
 * hooks are empty, which leaves service-side endpoints untouched.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    // Dedicated IEndpointBehavior used to add an OAuthDataParameterInspector parameter if requested
    internal class OAuthDataParameterBehavior : IEndpointBehavior
    {
        public OAuthDataParameterBehavior(IParameterInspector paramInspector)
        {
            // Null is refused at construction rather than surfacing later, when the inspector is
            // attached to each operation.
            if (paramInspector == null)
            {
                throw new ArgumentNullException();
            }

            this.paramInspector = paramInspector;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            foreach (ClientOperation op in clientRuntime.ClientOperations)
            {
                // One inspector instance is shared by all operations, so any state it holds spans
                // every call.
                op.ClientParameterInspectors.Add(paramInspector);
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        private IParameterInspector paramInspector = null;
    }
}
