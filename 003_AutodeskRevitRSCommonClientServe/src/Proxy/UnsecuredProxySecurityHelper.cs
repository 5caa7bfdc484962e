using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// Security helper class that used to create proxy that no security or encryption is implemented, it is used for local connection only
    /// </summary>
    public class UnsecuredProxySecurityHelper : IProxySecurityHelper
    {
        /// <summary>
        /// Get security mode for basic http binding
        /// </summary>
        /// <returns><see cref="BasicHttpSecurity"/></returns>
        public BasicHttpSecurity GetSecurityModeForBasicHttpBinding()
        {
            BasicHttpSecurity securityMode = new BasicHttpSecurity();
            securityMode.Mode = BasicHttpSecurityMode.None;
            return securityMode;
        }

        /// <summary>
        /// Create a ssl security binding element for custom binding
        /// </summary>
        /// <returns></returns>
        public SslStreamSecurityBindingElement CreateSslStreamSecurityBindingElement()
        {
            // Returns null, meaning no SSL element is added to a custom binding.
            return null;
        }
    }
}
