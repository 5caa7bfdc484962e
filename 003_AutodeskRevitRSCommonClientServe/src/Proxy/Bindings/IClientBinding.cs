using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    /// <summary>
    /// A named binding, built with the security the action asks for.
    /// </summary>
    public interface IClientBinding
    {
        string BindingName { get; }

        Binding GetBinding(IProxySecurityHelper securityHelper);
    }
}
