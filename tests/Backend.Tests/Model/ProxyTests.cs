using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Castle;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Xunit;

namespace Backend.Tests.Model
{
    /// <summary>
    /// Tests in this collection share ProxyProvider.Instance and the static OAuthHeader, so xUnit
    /// runs them one at a time.
    /// </summary>
    [Collection("ModelService")]
    public class ProxyTests
    {
        /// <summary>
        /// The server returns this reply to every call whatever the action, so both proxies get
        /// true.
        /// </summary>
        private const string AliveReply =
            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
            "<IsServiceAliveResponse xmlns=\"http://Autodesk.Revit.RevitServer.Services.Protected.Model\">" +
            "<IsServiceAliveResult>true</IsServiceAliveResult></IsServiceAliveResponse></s:Body></s:Envelope>";

        [Fact]
        public async Task BufferedAndStreamedProxiesCallTheServiceWithTheAuthHeader()
        {
            var seen = new List<string>();
            using var server = new LoopbackServer(context =>
            {
                // Handlers run on pool tasks, so additions to the list are locked.
                lock (seen) seen.Add($"{context.Request.Url.AbsolutePath} {context.Request.Headers["SOAPAction"]} {context.Request.Headers["Authorization"]}");
                context.Response.ContentType = "text/xml; charset=utf-8";
                var body = Encoding.UTF8.GetBytes(AliveReply);
                context.Response.OutputStream.Write(body, 0, body.Length);
            });
            var endpoint = new EndpointElement { Scheme = "http", Host = "127.0.0.1", Port = server.Port };
            // This is static, so every proxy created afterwards sends this header.
            AuthHeaderInserter.OAuthHeader = "Bearer token-1";

            var buffered = ProxyProvider.Instance.GetBufferedProxy<IModelService>(endpoint, false);
            var streamed = ProxyProvider.Instance.GetStreamedProxy<IModelService>(endpoint);

            Assert.True(await buffered.Proxy.IsServiceAliveAsync());
            Assert.True(await streamed.Proxy.IsServiceAliveAsync());
            // A second request for the same endpoint returns the cached streamed proxy.
            Assert.Same(streamed, ProxyProvider.Instance.GetStreamedProxy<IModelService>(endpoint));
            Assert.Equal(new Uri($"http://127.0.0.1:{server.Port}/ModelService2015/ModelService.svc/basichttpbuffer"),
                ProxyProvider.Instance.GetProxyUri<IModelService>(BasicHttpBufferAction.GetAction(endpoint)));
            // The calls are awaited in turn, so the buffered call comes first. Each binding has
            // its own path suffix, and both carry the SOAP action and the auth header.
            Assert.Equal(new[]
            {
                "/ModelService2015/ModelService.svc/basichttpbuffer \"http://Autodesk.Revit.RevitServer.Services.Protected.Model/IModelService/IsServiceAlive\" Bearer token-1",
                "/ModelService2015/ModelService.svc/basichttpstream \"http://Autodesk.Revit.RevitServer.Services.Protected.Model/IModelService/IsServiceAlive\" Bearer token-1"
            }, seen);
            buffered.Dispose();
        }

        [Fact]
        public void ASecureEndpointGetsTransportSecurity()
        {
            var secure = BasicHttpStreamAction.GetAction(new EndpointElement { Scheme = "https", Host = "127.0.0.1" });
            var plain = BasicHttpStreamAction.GetAction(new EndpointElement { Scheme = "http", Host = "127.0.0.1" });

            // The https scheme selects a binding whose Scheme is https. A plain http endpoint
            // still gets a streamed transfer mode.
            Assert.Equal("https", ((System.ServiceModel.BasicHttpBinding)secure.ClientBinding.GetBinding(secure.CreateSecurityHelper())).Scheme);
            Assert.Equal(System.ServiceModel.TransferMode.Streamed,
                ((System.ServiceModel.BasicHttpBinding)plain.ClientBinding.GetBinding(plain.CreateSecurityHelper())).TransferMode);
        }

        /// <summary>
        /// This type has a parameterless constructor, so the good config is accepted.
        /// </summary>
        public class Configured
        {
        }

        /// <summary>
        /// This type has only a string constructor; the verifier reports it as a fault.
        /// </summary>
        public class NeedsAString
        {
            public NeedsAString(string value)
            {
            }
        }

        [Fact]
        public void CastleConfigVerifierAcceptsAGoodFileAndNamesEveryFault()
        {
            var dir = Directory.CreateTempSubdirectory("castle-").FullName;
            // The configs name the assembly Backend.Tests, so a copy is placed beside them in the
            // folder being verified.
            File.Copy(typeof(ProxyTests).Assembly.Location, Path.Combine(dir, "Backend.Tests.dll"));
            // "+" is the CLR separator for a nested type name.
            File.WriteAllText(Path.Combine(dir, "good.config"),
                "<configuration><components><component id=\"a\" service=\"Backend.Tests.Model.ProxyTests+Configured, Backend.Tests\" /></components></configuration>");
            File.WriteAllText(Path.Combine(dir, "bad.config"),
                "<configuration><include configfile=\"missing.config\" /><components>" +
                "<component id=\"b\" type=\"Backend.Tests.Model.NoSuchType, Backend.Tests\" />" +
                "<component id=\"c\" type=\"Some.Type, NoSuchAssembly\" />" +
                "<component id=\"d\" type=\"Backend.Tests.Model.ProxyTests+NeedsAString, Backend.Tests\" />" +
                "</components></configuration>");

            var good = new CastleConfigVerifier(dir, "good.config");
            // A bad file throws from the constructor with one message that lists every fault. A
            // missing top-level file throws as well.
            var bad = Assert.Throws<InvalidOperationException>(() => new CastleConfigVerifier(dir, "bad.config"));
            var missing = Assert.Throws<InvalidOperationException>(() => new CastleConfigVerifier(dir, "none.config"));

            Assert.Empty(good.Errors);
            Assert.Contains("File not found: missing.config", bad.Message);
            // The message quotes the component element that failed.
            Assert.Contains("<component id=\"b\" type=", bad.Message);
            Assert.Contains("Type not found: Backend.Tests.Model.NoSuchType", bad.Message);
            Assert.Contains("Assembly file not found: NoSuchAssembly", bad.Message);
            Assert.Contains("Type does not have parameterless constructor", bad.Message);
            Assert.Contains("ConfigFile not found: none.config", missing.Message);
        }
    }
}
