/*
 * Client action that binds the configured endpoint with BasicHttpLongRunningBufferBinding. When it
 * customizes a channel factory, it first applies the base customization, then lifts the data
 * contract serializer's object-graph limit on every operation, and finally adds the auth header
 * and OAuth parameter behaviors. Instances come only from GetAction.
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
    #region BasicHttpLongRunningBuffer Action

    public class BasicHttpLongRunningBufferAction : BaseClientAction
    {
        #region Construction

        private BasicHttpLongRunningBufferAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            ActionName = "BasicHttpLongRunningBufferAction";
            ClientBinding = BasicHttpLongRunningBufferBinding.Binding;
            ActionEndpoint = endpoint;
        }

        public static IClientAction GetAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            return new BasicHttpLongRunningBufferAction(endpoint);
        }
        #endregion

        #region Public Methods
        public override void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory)
        {
            // Let BaseClientAction handle its tasks first
            base.CustomizeChannelFactory<T>(channelFactory);

            // Specific customizations for BasicHttpLongRunningBuffer

            foreach (OperationDescription o in channelFactory.Endpoint.Contract.Operations)
            {
                // Operations without a DataContractSerializerOperationBehavior are skipped, so
                // only data-contract-serialized operations get the new limit.
                DataContractSerializerOperationBehavior dataContractBehavior
                    = o.Behaviors.Find<DataContractSerializerOperationBehavior>()
                    as DataContractSerializerOperationBehavior;

                if (dataContractBehavior != null)
                {
                    // Int32.MaxValue removes the practical cap on objects serialized or
                    // deserialized per message, so large payloads are not rejected for exceeding
                    // the default count.
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            // Added once per factory; the behavior collection is keyed by type.
            channelFactory.Endpoint.EndpointBehaviors.Add(new AuthHeaderBehavior(new AuthHeaderInserter()));
            channelFactory.Endpoint.EndpointBehaviors.Add(new OAuthDataParameterBehavior(new OAuthDataParameterInspector()));
        }
        #endregion

    }

    #endregion
}
