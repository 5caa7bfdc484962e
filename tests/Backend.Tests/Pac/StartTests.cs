using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Autodesk.C4R.PAC.Core;
using Backend.Tests.Cloud;
using Pac;
using Xunit;

namespace Backend.Tests.Pac
{
    [Collection("ModelService")]
    public class StartTests
    {
        private readonly PacFixture pac;

        public StartTests(PacFixture pac)
        {
            this.pac = pac;
            pac.Log.Clear();
        }

        [Fact]
        public void TheStartedServiceCachesAnOpenedModelAndServesItsStreams()
        {
            // Binding port 0 lets the OS pick a free port. The listener is stopped again so the
            // service can bind it, though another process could take the port in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/pac/";
            probe.Stop();
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);

            using (var host = new PacHost())
            {
                host.Start(new NameValueCollection
                {
                    { "CacheRoot", pac.CacheRoot },
                    { "ServiceUrl", url },
                    { "SettingsUri", new Uri(pac.Cloud.Settings.BaseUri, "settings").ToString() },
                    { "SignInToken", pac.Cloud.Settings.Token },
                    { "SignInUserId", pac.Cloud.Settings.UserId }
                });
                var factory = new ChannelFactory<IPacService>(new BasicHttpBinding(), new EndpointAddress(url));
                var client = factory.CreateChannel();

                // An unknown activity is only logged. It must not stop the OpenModel that follows.
                client.SendActivity("Unknown", "x");
                // Arguments are project, model and region, separated by "|".
                client.SendActivity("OpenModel", $"{CloudFixture.Project}|{model}|US");
                // Caching happens in the background. This waits up to 100 × 100 ms = 10 s for the
                // 4 files.
                for (var i = 0; i < 100 && pac.CachedFiles(model).Length < 4; i++)
                {
                    Thread.Sleep(100);
                }
                using (var reader = new StreamReader(client.GetStream(CloudFixture.Project, model.ToString(), "ElementTable.0")))
                {
                    Assert.StartsWith("ElementTable.0 of ", reader.ReadToEnd());
                }
                ((IClientChannel)client).Close();
            }

            // Checked after the host is disposed. The cached files must remain, and disposal is
            // what logs "PAC stopped.".
            Assert.Equal(4, pac.CachedFiles(model).Length);
            Assert.True(pac.Log.Contains("Ignored unknown activity \"Unknown\""));
            Assert.True(pac.Log.Contains("PAC stopped."));
        }
    }
}
