/*
 * Supplies security settings for endpoints whose scheme is not plain http. Basic HTTP bindings get
 * transport security with no client or proxy credentials. The SSL stream element does not request
 * a client certificate, so any client identity has to travel in headers such as Authorization.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    public class SecureProxySecurityHelper : IProxySecurityHelper
    {
        #region IProxySecurityHelper Members

        public BasicHttpSecurity GetSecurityModeForBasicHttpBinding()
        {
            BasicHttpSecurity security = new BasicHttpSecurity();
            security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
            security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            security.Mode = BasicHttpSecurityMode.Transport;
            return security;
        }

        public SslStreamSecurityBindingElement CreateSslStreamSecurityBindingElement()
        {
            SslStreamSecurityBindingElement securityBindingElement = new SslStreamSecurityBindingElement();
            securityBindingElement.RequireClientCertificate = false;

            return securityBindingElement;
        }

        #endregion
    }
}
