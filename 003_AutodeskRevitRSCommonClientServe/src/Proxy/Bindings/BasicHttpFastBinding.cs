/*
 * Buffered basic HTTP binding named basichttpfast. It has the same size quotas as basichttpbuffer
 * but ten-second send and receive timeouts. Binding exposes one shared instance, and each
 * GetBinding call returns a new BasicHttpBinding configured from the security helper.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    public class BasicHttpFastBinding : AbstractClientBinding
    {
        private BasicHttpFastBinding(string bindingName)
        {
            this.BindingName = bindingName;
        }

        private static IClientBinding binding = new BasicHttpFastBinding("basichttpfast");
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
            // 6553600 bytes is 6.25 MiB. Buffered mode requires this to match
            // MaxReceivedMessageSize, so keep the two equal.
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
            // On the client, SendTimeout bounds the whole request-reply operation, so any call
            // taking over 10 seconds fails with a TimeoutException.
            basicHttpBinding.SendTimeout = TimeSpan.FromSeconds(10);
            basicHttpBinding.ReceiveTimeout = TimeSpan.FromSeconds(10);
            return basicHttpBinding;
        }

        #endregion
    }
}
