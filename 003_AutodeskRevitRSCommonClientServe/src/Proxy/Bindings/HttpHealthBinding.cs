/*
 * Buffered basic HTTP binding named httphealth, exposed as one shared instance through Binding.
 * GetBinding returns a new BasicHttpBinding per call with the same 6553600-byte caps and reader
 * quotas as basichttpbuffer, but a 60-second send timeout.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    public class HttpHealthBinding : AbstractClientBinding
    {
        private HttpHealthBinding(string bindingName)
        {
            this.BindingName = bindingName;
        }

        /// <summary>
        /// Single static instance; its name also forms the final segment of health endpoint paths.
        /// </summary>
        private static IClientBinding binding = new HttpHealthBinding("httphealth");
        #region Static Members

        public static IClientBinding Binding
        {
            get
            {
                return binding;
            }
        }
        #endregion

        #region IClientBinding Members

        public override Binding GetBinding(IProxySecurityHelper securityHelper)
        {
            BasicHttpBinding basicHttpBinding = CreateBasicHttpBinding(securityHelper);
            basicHttpBinding.TransferMode = TransferMode.Buffered;
            // Buffered mode requires MaxBufferSize to equal MaxReceivedMessageSize, so both stay
            // at 6553600 bytes.
            basicHttpBinding.MaxBufferSize = 6553600;
            basicHttpBinding.MaxBufferPoolSize = 6553600;
            basicHttpBinding.MaxReceivedMessageSize = 6553600;
            basicHttpBinding.ReaderQuotas.MaxArrayLength = 16384;
            basicHttpBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            basicHttpBinding.ReaderQuotas.MaxDepth = 32;
            basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = 16384;
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = 30 * 1024;
            basicHttpBinding.OpenTimeout = TimeSpan.FromSeconds(60);
            basicHttpBinding.CloseTimeout = TimeSpan.FromSeconds(60);
            // SendTimeout bounds the whole client operation, so a health call taking longer than
            // 60 seconds fails with a TimeoutException.
            basicHttpBinding.SendTimeout = TimeSpan.FromSeconds(60);
            basicHttpBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            return basicHttpBinding;
        }

        #endregion
    }
}
