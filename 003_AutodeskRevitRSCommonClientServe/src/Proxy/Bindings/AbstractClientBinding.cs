using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    /// <summary>
    /// Base class for the named HTTP binding profiles. The binding name also forms the last segment
    /// of the endpoint path.
    /// </summary>
    public abstract class AbstractClientBinding : IClientBinding
    {
        private string bindingName;

        /// <summary>
        /// Gets the name of the binding.
        /// </summary>
        /// <value>The name of the binding.</value>
        public string BindingName
        {
            get
            {
                return bindingName;
            }
            set
            {
                bindingName = value;
            }
        }

        /// <summary>
        /// Creates the basic HTTP binding.
        /// </summary>
        /// <param name="securityHelper">The security helper.</param>
        /// <returns>The Basic Http Binding.</returns>
        protected BasicHttpBinding CreateBasicHttpBinding(IProxySecurityHelper securityHelper)
        {

            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            // The security mode must match the scheme of the address. The security helper is
            // chosen from the endpoint's scheme.
            basicHttpBinding.Security = securityHelper.GetSecurityModeForBasicHttpBinding();
            // This name is a WCF label only. The URL path segment comes from BindingName in
            // BaseClientAction.GetEndpointAddress.
            basicHttpBinding.Name = this.BindingName;
            return basicHttpBinding;
        }

        #region IClientBinding Members

        public abstract Binding GetBinding(IProxySecurityHelper securityHelper);
      
        #endregion
    }
}
