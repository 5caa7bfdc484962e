/*
 * Client action for buffered basic HTTP calls. GetAction wraps an endpoint in an action bound to
 * the shared basichttpbuffer binding. Its channel factory customization lifts the serializer's
 * object graph limit and attaches the authorization header and OAuth data parameter behaviors.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Autodesk.Dorvanex.Configuration;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    public class BasicHttpBufferAction : BaseClientAction
    {
        #region Initializers

        private BasicHttpBufferAction(EndpointElement endpoint)
            : base()
        {
            this.ActionName = "BasicHttpBufferAction";
            this.ClientBinding = Bindings.BasicHttpBufferBinding.Binding;

            this.ActionEndpoint = endpoint;
        }

        public static IClientAction GetAction(EndpointElement endpoint)
        {
            return new BasicHttpBufferAction(endpoint);
        }
        #endregion

        #region Public Overrides

        public override void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory)
        {
            foreach (OperationDescription operationDescription in channelFactory.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior requestFormatterBehaviour =
                    operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();

                if (requestFormatterBehaviour != null)
                {
                    // Operations lacking a DataContractSerializer behavior keep their defaults.
                    // The others may deserialize object graphs of any item count, which leaves the
                    // binding quotas as the limits.
                    requestFormatterBehaviour.MaxItemsInObjectGraph = int.MaxValue;
                }
            }

            // Each factory gets its own inserter, but all inserters read the static OAuthHeader,
            // so channels send whatever value is current at send time.
            channelFactory.Endpoint.EndpointBehaviors.Add(new AuthHeaderBehavior(new AuthHeaderInserter()));
            channelFactory.Endpoint.EndpointBehaviors.Add(new OAuthDataParameterBehavior(new OAuthDataParameterInspector()));

        }

        #endregion
    }
}
