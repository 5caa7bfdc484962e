using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    /// <summary>
    /// How to reach a service: its address, binding and security, and the nodes on the way.
    /// </summary>
    public interface IClientAction
    {
        string ActionName { get; }

        Bindings.IClientBinding ClientBinding { get; }

        EndpointAddress GetEndpointAddress(string relativeAddress);

        bool HasViaNode();

        string GetNode(BaseClientAction.NodeType nodeType);

        IProxySecurityHelper CreateSecurityHelper();

        void CustomizeChannelFactory<T>(ChannelFactory<T> channelFactory);
    }
}
