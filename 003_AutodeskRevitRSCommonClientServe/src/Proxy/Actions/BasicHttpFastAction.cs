/*
 * Client action that pairs an endpoint from configuration with BasicHttpFastBinding; callers get
 * instances only through GetAction because the constructor is private, and CustomizeChannelFactory
 * adds the auth header and OAuth parameter behaviors to a factory after the base class's own
 * customization.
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
    #region BasicHttpFast Action

    public class BasicHttpFastAction : BaseClientAction
    {
        #region Construction

        private BasicHttpFastAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            ActionName = "BasicHttpFastAction";
            ClientBinding = BasicHttpFastBinding.Binding;
            ActionEndpoint = endpoint;
        }

        /// <summary>
        /// Returns the interface type, so callers depend only on IClientAction.
        /// </summary>
        public static IClientAction GetAction(Autodesk.Dorvanex.Configuration.EndpointElement endpoint)
        {
            return new BasicHttpFastAction(endpoint);
        }

        #endregion

        #region Public Methods

        public override void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory)
        {
            // Let BaseClientAction handle its tasks first
            base.CustomizeChannelFactory<T>(channelFactory);

            // Specific customizations for BasicHttpFastAction

            channelFactory.Endpoint.EndpointBehaviors.Add(new AuthHeaderBehavior(new AuthHeaderInserter()));
            // Call once per factory: EndpointBehaviors is keyed by behavior type, and adding a
            // second behavior of a type already present throws.
            channelFactory.Endpoint.EndpointBehaviors.Add(new OAuthDataParameterBehavior(new OAuthDataParameterInspector()));
        }
        #endregion

    }

    #endregion
}
