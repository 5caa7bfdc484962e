using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Xml;
using Autodesk.C4R.PAC.Core;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Pac
{
    /// <summary>
    /// Serves IPacService over SOAP 1.1 on an HttpListener, as a WCF client with a BasicHttpBinding
    /// calls it: SendActivity (one way) and GetStream.
    /// </summary>
    public sealed class PacServiceEndpoint : IDisposable
    {
        /// <summary>
        /// Namespace and action prefix must match the service contract, since the SOAPAction header
        /// is compared with them exactly.
        /// </summary>
        public const string Namespace = "http://tempuri.org/";
        private const string ActionPrefix = Namespace + "IPacService/";

        [MessageContract(WrapperName = "SendActivity", WrapperNamespace = Namespace, IsWrapped = true)]
        public class SendActivityRequest
        {
            /// <summary>
            /// Field names and orders give the element names and order that a WCF client sends.
            /// </summary>
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public string activity;
            [MessageBodyMember(Namespace = Namespace, Order = 1)] public string context;
        }

        [MessageContract(WrapperName = "GetStream", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetStreamRequest
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public string project;
            [MessageBodyMember(Namespace = Namespace, Order = 1)] public string model;
            [MessageBodyMember(Namespace = Namespace, Order = 2)] public string stream;
        }

        [MessageContract(WrapperName = "GetStreamResponse", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetStreamResponse
        {
            /// <summary>
            /// A byte array is carried in the SOAP body as base64 text.
            /// </summary>
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public byte[] GetStreamResult;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly IPacService service;
        private readonly ILog log;

        public PacServiceEndpoint(string url, IPacService service, IExecutionContext context)
        {
            this.service = service;
            log = context.GetLogger();
            // The url must end with "/", as HttpListener requires of a prefix.
            listener.Prefixes.Add(url);
            listener.Start();
            // The listen loop runs on the thread pool, so the constructor returns at once.
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Each request runs on its own task, so a slow GetStream does not hold up
                // accepting others.
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                // WCF clients quote the SOAPAction value; a missing header gives an empty action
                // and so a 404.
                var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                // int.MaxValue sets no limit on the size of the buffered headers.
                var request = Message.CreateMessage(XmlReader.Create(context.Request.InputStream), int.MaxValue, MessageVersion.Soap11);
                if (action == ActionPrefix + "SendActivity")
                {
                    var call = (SendActivityRequest)TypedMessageConverter.Create(typeof(SendActivityRequest), action).FromMessage(request);
                    // The 202 is sent before the call, as a one-way client expects; a failure of
                    // SendActivity is then only logged.
                    context.Response.StatusCode = 202;
                    context.Response.Close();
                    service.SendActivity(call.activity, call.context);
                    return;
                }
                if (action == ActionPrefix + "GetStream")
                {
                    var call = (GetStreamRequest)TypedMessageConverter.Create(typeof(GetStreamRequest), action).FromMessage(request);
                    // The whole stream is buffered in memory before the reply is written.
                    var content = new MemoryStream();
                    using (var stream = service.GetStream(call.project, call.model, call.stream))
                    {
                        // A null stream gives an empty result instead of a fault.
                        stream?.CopyTo(content);
                    }
                    // The reply action is the request action with Response appended.
                    var reply = TypedMessageConverter.Create(typeof(GetStreamResponse), action + "Response")
                        .ToMessage(new GetStreamResponse { GetStreamResult = content.ToArray() }, MessageVersion.Soap11);
                    reply.Headers.Clear();
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    // Disposing the writer flushes the envelope before the response is closed.
                    using (var writer = XmlDictionaryWriter.CreateTextWriter(context.Response.OutputStream))
                    {
                        reply.WriteMessage(writer);
                    }
                    context.Response.Close();
                    return;
                }
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
            catch (Exception e)
            {
                log.Error("IPacService call failed.", e);
                try
                {
                    // The response may already be closed, as after SendActivity's 202; the
                    // exception this throws is ignored.
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closing the listener also ends the Listen loop, whose pending GetContextAsync throws.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
