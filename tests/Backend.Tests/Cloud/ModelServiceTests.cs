using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading.Tasks;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.Config.Client;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Xunit;

namespace Backend.Tests.Cloud
{
    [Collection("ModelService")]
    public class ModelServiceTests
    {
        private readonly CloudFixture cloud;

        public ModelServiceTests(PacFixture pac)
        {
            cloud = pac.Cloud;
            // The header is static and one test overwrites it. Setting it in the constructor gives
            // every test the valid token again.
            AuthHeaderInserter.OAuthHeader = "Bearer " + cloud.Settings.Token;
        }

        private EndpointElement Endpoint => new EndpointElement { Scheme = "http", Host = "127.0.0.1", Port = cloud.Port };

        private static ServiceModelSessionToken Session(Guid model) =>
            new ServiceModelSessionToken(new ModelIdentity(new GUIDValue(model)), "PAC", "pac-user", "pac-token", "test", Guid.NewGuid().ToString(), null, null, CloudFixture.Project);

        private static ModelVersion Version(int number, Guid episode) =>
            new ModelVersion(new VersionNumber(number), new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(episode)), GUIDValue.Invalid));

        private static BeginReadDataRequestMessage Read(Guid model, ModelVersion from) => new BeginReadDataRequestMessage
        {
            SessionToken = Session(model),
            RequestedVersionFrom = from,
            RequestedVersionTo = ModelVersion.MaxModelVersion,
            ReadOption = ReadDataOption.AllResources
        };

        /// <summary>
        /// Version -1 with an empty episode starts before the first version, so the whole history
        /// is read.
        /// </summary>
        private static readonly ModelVersion First = Version(-1, Guid.Empty);

        [Fact]
        public async Task BeginReadDataReturnsTheVersionsAfterTheStartWithTheirResources()
        {
            var buffered = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Endpoint).Proxy;
            var streamed = ProxyProvider.Instance.GetStreamedProxy<IModelService>(Endpoint).Proxy;

            var all = await buffered.BeginReadDataAsync(Read(CloudFixture.ModelA, First));
            var latest = all.ModelDataResourceMap.Keys.Last();
            // Starting from the first version returns only the later ones, 2 and 3.
            var rest = await streamed.BeginReadDataAsync(Read(CloudFixture.ModelA, all.ModelDataResourceMap.Keys.First()));
            // Starting from the latest version gives an empty map and the no-update token.
            var none = await buffered.BeginReadDataAsync(Read(CloudFixture.ModelA, latest));

            Assert.Equal(new[] { 1, 2, 3 }, all.ModelDataResourceMap.Keys.Select(v => v.Version.Version));
            Assert.Equal(new[] { "ElementStream.1", "ElementStream.2", "ElementTable.0", "GlobalData.0", "HistoryTable.0" },
                all.ModelDataResourceMap.Values.First().Select(r => r.Key.ResourceFileName));
            Assert.NotEqual(ModelDataAccessToken.ModelDataAccessNoUpdateToken, all.DataAccessToken);
            Assert.Equal(new[] { 2, 3 }, rest.ModelDataResourceMap.Keys.Select(v => v.Version.Version));
            Assert.Empty(none.ModelDataResourceMap);
            Assert.Equal(ModelDataAccessToken.ModelDataAccessNoUpdateToken, none.DataAccessToken);
        }

        [Fact]
        public async Task SignedUrisServeTheFilesWithTheirMD5UntilTheReadEnds()
        {
            var proxy = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Endpoint).Proxy;
            var read = await proxy.BeginReadDataAsync(Read(CloudFixture.ModelB, First));
            // The resources of all versions, flattened into one list.
            var resources = read.ModelDataResourceMap.Values.SelectMany(v => v.Select(r => r.Key)).ToList();

            var uris = await proxy.GetDataURIsListAsync(Session(CloudFixture.ModelB), read.DataAccessToken, resources);
            var single = await proxy.GetDataURIAsync(Session(CloudFixture.ModelB), read.DataAccessToken, resources[0]);

            Assert.Equal(resources.Count, uris.Count);
            using var http = new HttpClient();
            var response = await http.GetAsync(single);
            var content = await response.Content.ReadAsByteArrayAsync();
            Assert.StartsWith("ContentDocuments.0 of", System.Text.Encoding.UTF8.GetString(content));
            Assert.Equal(Convert.ToBase64String(MD5.HashData(content)), response.Headers.GetValues("x-amz-meta-md5").Single());
            Assert.Equal(HttpStatusCode.Forbidden, (await http.GetAsync(single.ToString().Replace("signature=", "signature=0"))).StatusCode);

            // Once the read is ended, its access token no longer yields URIs.
            await proxy.EndReadDataAsync(Session(CloudFixture.ModelB), read.DataAccessToken, Guid.Empty);
            await Assert.ThrowsAnyAsync<FaultException>(() => proxy.GetDataURIsListAsync(Session(CloudFixture.ModelB), read.DataAccessToken, resources));
        }

        [Fact]
        public async Task FaultsNameAMissingModelAnUnauthorizedCallAndARollBack()
        {
            var proxy = ProxyProvider.Instance.GetBufferedProxy<IModelService>(Endpoint).Proxy;

            await Assert.ThrowsAsync<FaultException<ModelMissingFault>>(() => proxy.BeginReadDataAsync(Read(Guid.NewGuid(), First)));
            // A start version whose episode does not match the model's history is refused as a
            // rollback.
            await Assert.ThrowsAsync<FaultException<ModelIncompatibleRollbackFault>>(() =>
                proxy.BeginReadDataAsync(Read(CloudFixture.ModelA, Version(2, Guid.NewGuid()))));
            await Assert.ThrowsAsync<FaultException<ModelIncompatibleRollbackFault>>(() =>
                proxy.BeginReadDataAsync(Read(CloudFixture.ModelB, Version(7, Guid.NewGuid()))));

            // This comes last because it breaks authorization for the remaining calls. The next
            // test's constructor restores it.
            AuthHeaderInserter.OAuthHeader = "Bearer someone-else";
            await Assert.ThrowsAsync<FaultException<UnauthorizedResourceFault>>(() => proxy.BeginReadDataAsync(Read(CloudFixture.ModelA, First)));
        }

        [Fact]
        public void SettingsJsonPointsPart005AtTheStandIn()
        {
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(null, new Uri(cloud.Settings.BaseUri, "settings")));

            var model = wrapper.GetServiceEndpoint("US", RevitCloudClientSettingsWrapper.ModelServiceName);

            Assert.Equal(("127.0.0.1", cloud.Port), (model.Host, model.Port));
            Assert.Equal("/gateway", wrapper.GetServiceEndpoint("US", RevitCloudClientSettingsWrapper.GatewayServiceName).Path);
            Assert.Equal("S3", wrapper.GetDataStorageProviderName("US"));
        }
    }
}
