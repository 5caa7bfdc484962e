/*
 * Buffered basic HTTP binding registered under the name basichttpbuffer. Binding exposes one
 * shared instance, and each GetBinding call builds a fresh BasicHttpBinding from the security
 * helper. Messages are capped at 6553600 bytes (6.25 MiB), with five minutes to send and ten to
 * receive.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings
{
    public class BasicHttpBufferBinding : AbstractClientBinding
    {
        private BasicHttpBufferBinding(string bindingName)
        {
            this.BindingName = bindingName;
        }

        /// <summary>
        /// The private constructor and this static field make Binding the only instance. Its name
        /// serves as both the WCF binding name and the last path segment of endpoint addresses.
        /// </summary>
        private static IClientBinding binding = new BasicHttpBufferBinding("basichttpbuffer");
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
            // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, so
            // these two must change together.
            basicHttpBinding.MaxBufferSize = 6553600;
            basicHttpBinding.MaxBufferPoolSize = 6553600;
            basicHttpBinding.MaxReceivedMessageSize = 6553600;
            basicHttpBinding.ReaderQuotas.MaxArrayLength = 16384;
            basicHttpBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            basicHttpBinding.ReaderQuotas.MaxDepth = 32;
            basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = 16384;
            // 30 * 1024 = 30720 characters is the longest single string the reader accepts,
            // whatever the larger message cap.
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = 30 * 1024;
            basicHttpBinding.OpenTimeout = TimeSpan.FromSeconds(60);
            basicHttpBinding.CloseTimeout = TimeSpan.FromSeconds(60);
            basicHttpBinding.SendTimeout = TimeSpan.FromMinutes(5);
            basicHttpBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            return basicHttpBinding;
        }

        #endregion
    }
}
