/*
 * Client action that binds the configured endpoint with BasicHttpStreamBinding. Its channel
 * factory customization matches the buffered action's: base customization first, then an unlimited
 * object-graph size for every data-contract-serialized operation, then the auth header and OAuth
 * parameter behaviors. The private constructor leaves GetAction as the only way to create one.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System;

using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings;

using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    #region BasicHttpStream Action

    public class BasicHttpStreamAction : BaseClientAction
    {
        #region Construction

        private BasicHttpStreamAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            ActionName = "BasicHttpStreamAction";
            ClientBinding = BasicHttpStreamBinding.Binding;
            ActionEndpoint = endpoint;
        }

        public static IClientAction GetAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            return new BasicHttpStreamAction(endpoint);
        }
        #endregion

        #region Public Methods
        public override void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory)
        {
            // Let BaseClientAction handle its tasks first
            base.CustomizeChannelFactory<T>(channelFactory);

            // Specific customizations for BasicHttpStream

            foreach (OperationDescription o in channelFactory.Endpoint.Contract.Operations)
            {
                // Find returns null when the operation has no data contract serializer behavior;
                // such operations keep their settings.
                DataContractSerializerOperationBehavior dataContractBehavior
                    = o.Behaviors.Find<DataContractSerializerOperationBehavior>()
                    as DataContractSerializerOperationBehavior;

                if (dataContractBehavior != null)
                {
                    // Raising MaxItemsInObjectGraph to Int32.MaxValue keeps messages with many
                    // objects from failing against the serializer's default limit.
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            // One call per factory, since EndpointBehaviors rejects a second behavior of the same
            // type.
            channelFactory.Endpoint.EndpointBehaviors.Add(new AuthHeaderBehavior(new AuthHeaderInserter()));
            channelFactory.Endpoint.EndpointBehaviors.Add(new OAuthDataParameterBehavior(new OAuthDataParameterInspector()));
        }
        #endregion

    }

    #endregion
}
