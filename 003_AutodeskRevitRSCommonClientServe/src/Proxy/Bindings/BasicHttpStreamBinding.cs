/*
 * Streamed basic HTTP binding named basichttpstream, exposed as one shared instance through
 * Binding. Each GetBinding call builds a new BasicHttpBinding from the security helper. It allows
 * message bodies far larger than the buffered bindings and a nine-hour send timeout, while keeping
 * the same reader quotas and open and close timeouts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    public class BasicHttpStreamBinding : AbstractClientBinding
    {
        private BasicHttpStreamBinding(string bindingName)
        {
            this.BindingName = bindingName;
        }

        private static IClientBinding binding = new BasicHttpStreamBinding("basichttpstream");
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
            basicHttpBinding.TransferMode = TransferMode.Streamed;
            basicHttpBinding.MaxBufferSize = 655360;
            basicHttpBinding.MaxBufferPoolSize = 655360;
            // In streamed mode only headers are buffered, so MaxBufferSize (655360 bytes, 640 KiB)
            // limits headers. MaxReceivedMessageSize allows bodies up to 6147483647 bytes, about
            // 5.7 GiB, which fits because that property is a long.
            basicHttpBinding.MaxReceivedMessageSize = 6147483647;
            basicHttpBinding.ReaderQuotas.MaxArrayLength = 16384;
            basicHttpBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            basicHttpBinding.ReaderQuotas.MaxDepth = 32;
            basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = 16384;
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = 30 * 1024;
            basicHttpBinding.OpenTimeout = TimeSpan.FromSeconds(60);
            basicHttpBinding.CloseTimeout = TimeSpan.FromSeconds(60);
            // Nine hours to send a streamed body before the operation times out.
            basicHttpBinding.SendTimeout = TimeSpan.FromHours(9);
            basicHttpBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            return basicHttpBinding;
        }

        #endregion
    }
}
