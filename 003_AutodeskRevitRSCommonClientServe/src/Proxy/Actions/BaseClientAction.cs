/*
 * Base for client actions, each pairing a configured endpoint (host, scheme, port) with one shared
 * binding. Subclasses set ActionName, ClientBinding and ActionEndpoint in their constructors.
 * ClientProxyFactory then calls GetEndpointAddress to build the service URI and
 * CreateSecurityHelper to pick transport security. It calls CustomizeChannelFactory once, when it
 * makes a new channel factory for a key. The nodes map holds optional target and via node names
 * that feed the factory cache key and ToString.
 */
using System;
using Autodesk.Dorvanex.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Autodesk.Dorvanex;
using System.Collections.Generic;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    public class BaseClientAction : IClientAction
    {
        public enum NodeType
        {
            TargetNode, ViaNode
        };

        #region Protected Members
        private string actionName = string.Empty;
        private Bindings.IClientBinding clientBinding;
        protected EndpointElement ActionEndpoint { get; set; }
        protected bool Secure { get; set; }
        protected Dictionary<NodeType, string> nodes = new Dictionary<NodeType, string>();

        #endregion

        #region Public Accessors
        public string ActionName
        {
            get { return actionName; }
            protected set { actionName = value; }
        }
        public Bindings.IClientBinding ClientBinding
        {
            get { return clientBinding; }
            protected set { clientBinding = value; }
        }

        public String GetNode(NodeType nodeType)
        {
            // Throws KeyNotFoundException when that node was never recorded, so check HasViaNode
            // or ContainsKey first, as ToString does.
            return nodes[nodeType];
        }

        public bool HasViaNode()
        {
            return nodes.ContainsKey(NodeType.ViaNode);
        }
        #endregion

        #region Public Methods
        public virtual EndpointAddress GetEndpointAddress(string relativeAddress)
        {
            Guard.IsNull(ActionEndpoint, "ActionEndpoint");
            // The binding name is appended straight after the relative address with no separator.
            // A relative address ending in a slash gives a path such as
            // /ModelService2015/ModelService.svc/basichttpbuffer. An empty relative address leaves
            // just the binding name as the path.
            string fullPath = relativeAddress + this.ClientBinding.BindingName;
            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Host = this.ActionEndpoint.Host;
            uriBuilder.Scheme = this.ActionEndpoint.Scheme;
            uriBuilder.Port = this.ActionEndpoint.Port;
            uriBuilder.Path = fullPath;
            Uri uriAddress = uriBuilder.Uri;
            return new EndpointAddress(uriAddress);
        }

        public virtual void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory)
        {
            // add to customize/modify channel factory based on action, or configured thru uri's
        }

        public IProxySecurityHelper CreateSecurityHelper()
        {
            Guard.IsNull(ActionEndpoint, "ActionEndpoint");
            // Only the exact lowercase scheme http gets the unsecured helper; https or any other
            // value falls through to transport security.
            if (ActionEndpoint.Scheme == "http")
            {
                return new UnsecuredProxySecurityHelper();
            }
            else
            {
                return new SecureProxySecurityHelper();
            }
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            Guard.IsNull(ActionEndpoint, "ActionEndpoint");
            String endpointInfo = String.Format("Host{0}, Scheme{1}, Port{2}",
                ActionEndpoint.Host, ActionEndpoint.Scheme, ActionEndpoint.Port);
            return "Client Action = " + ActionName + ", Target Node = " + 
                (nodes.ContainsKey(NodeType.TargetNode) ? GetNode(NodeType.TargetNode) : string.Empty) +
                (HasViaNode() ? ", Via Node = " + GetNode(NodeType.ViaNode) : string.Empty) +
                ", Binding Name = " + ClientBinding.BindingName + ", Endpoint = " + endpointInfo;
        }
        #endregion
    }
}
