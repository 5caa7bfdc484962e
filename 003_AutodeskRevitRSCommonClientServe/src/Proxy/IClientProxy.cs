using System;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// A proxy over an open channel, keyed in the provider's cache; raises FaultedClientProxy when
    /// its channel faults.
    /// </summary>
    public interface IClientProxy : IDisposable
    {
        string ChannelKey { get; set; }

        IChannel Channel { get; }

        event EventHandler FaultedClientProxy;
    }

    /// <summary>
    /// A proxy whose channel implements the service contract <typeparamref name="T"/>.
    /// </summary>
    public interface IClientProxy<T> : IClientProxy
    {
        T Proxy { get; }
    }

    /// <summary>
    /// Holds a channel and opens it.
    /// </summary>
    public interface IChannelWrapper<T> : IDisposable
    {
        T Proxy { get; set; }
    }

    /// <summary>
    /// Builds proxies of one service contract at its relative address.
    /// </summary>
    public interface IClientProxyFactory : IDisposable
    {
        string RelativeAddress { get; }

        IClientProxy<T> GetProxy<T>(Actions.IClientAction clientAction);
    }

    /// <summary>
    /// Finds the proxy factory of a service contract and builds proxies through it.
    /// </summary>
    public interface IProxyManager : IDisposable
    {
        string GetRelativeAddressFromFactory(Type t);

        IClientProxy<T> GetProxy<T>(Actions.IClientAction clientAction, string channelKey);

        IClientProxy<T> GetProxy<T>(Actions.IClientAction clientAction);

        IClientProxyFactory GetClientProxyFactory(Type t);
    }

    /// <summary>
    /// The transport security of a binding, secure or not.
    /// </summary>
    public interface IProxySecurityHelper
    {
        System.ServiceModel.BasicHttpSecurity GetSecurityModeForBasicHttpBinding();

        SslStreamSecurityBindingElement CreateSslStreamSecurityBindingElement();
    }
}
