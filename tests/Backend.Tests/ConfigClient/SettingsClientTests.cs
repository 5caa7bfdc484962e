using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Autodesk.Revit.Config.Client;
using Xunit;

namespace Backend.Tests.ConfigClient
{
    public class SettingsClientTests
    {
        private class ListLogger : ILogger
        {
            public readonly List<string> Messages = new List<string>();
            /// <summary>
            /// The lock guards the list against messages logged from other threads.
            /// </summary>
            public void LogMessage(string message) { lock (Messages) Messages.Add(message); }
        }

        private static readonly string Json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json"));

        /// <summary>
        /// Lowercase hex of the SHA-512 of the UTF-8 bytes, the form sent in the checksum header.
        /// </summary>
        private static string Sha512(string text) =>
            Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        /// <summary>
        /// Serves the settings JSON; <paramref name="checksum"/> picks the header value (null: none).
        /// </summary>
        private static LoopbackServer SettingsService(Func<string> checksum, Func<bool> available, Action counted = null) =>
            new LoopbackServer(context =>
            {
                // The count is taken before the availability check, so 503 replies are counted
                // too.
                counted?.Invoke();
                if (!available())
                {
                    context.Response.StatusCode = 503;
                    return;
                }
                var sum = checksum();
                if (sum != null)
                {
                    context.Response.Headers["x-amz-meta-ads-sha512"] = sum;
                }
                var body = Encoding.UTF8.GetBytes(Json);
                context.Response.OutputStream.Write(body, 0, body.Length);
            });

        [Fact]
        public void SettingsAreReadFromTheFileBesideTheLibrary()
        {
            var logger = new ListLogger();
            using var wrapper = new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(logger));

            var endpoint = wrapper.GetServiceEndpoint("GLOBAL", RevitCloudClientSettingsWrapper.ModelServiceName);

            Assert.Equal("http", endpoint.Scheme);
            Assert.Equal("127.0.0.1", endpoint.Host);
            Assert.Equal(8081, endpoint.Port);
            Assert.Equal("/model", endpoint.Path);
            Assert.Equal("127.0.0.1:8082", wrapper.GetPubNubOrigin());
            Assert.Contains(logger.Messages, m => m.StartsWith("Find model endpoint of region GLOBAL"));
        }

        [Fact]
        public void EndpointsBucketsAndStorageProviderAreLookedUpPerGeo()
        {
            using var wrapper = new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(null));

            Assert.Equal(-1, wrapper.GetServiceEndpoint("EMEA", RevitCloudClientSettingsWrapper.GatewayServiceName).Port);
            Assert.Equal("gateway.eu.test", wrapper.GetServiceEndpoint("EMEA", RevitCloudClientSettingsWrapper.GatewayServiceName).Host);
            Assert.Equal("permissions.us.test", wrapper.GetServiceEndpoint("GLOBAL", RevitCloudClientSettingsWrapper.ModelPermissionsServiceName).Host);
            Assert.Equal("models-eu", wrapper.GetS3BucketName("EMEA"));
            Assert.Equal("us-east-1", wrapper.GetS3BucketRegion("GLOBAL"));
            Assert.Equal("eu/{0}", wrapper.GetS3StreamTemplate("EMEA"));
            Assert.Equal("S3", wrapper.GetDataStorageProviderName("GLOBAL"));
            Assert.Equal("fileSystem", wrapper.GetDataStorageProviderName("EMEA"));
        }

        [Fact]
        public void UnknownGeoRegionOrServiceGivesNothing()
        {
            var logger = new ListLogger();
            using var wrapper = new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(logger));

            Assert.Null(wrapper.GetServiceEndpoint("MARS", RevitCloudClientSettingsWrapper.ModelServiceName));
            Assert.Null(wrapper.GetServiceEndpoint("GLOBAL", "unknown"));
            // APAC maps to a region that the settings do not hold.
            Assert.Equal(string.Empty, wrapper.GetS3BucketName("APAC"));
            // An unknown geo still gives the S3 provider.
            Assert.Equal("S3", wrapper.GetDataStorageProviderName("MARS"));
            Assert.Contains(logger.Messages, m => m.Contains("ap-missing in region part doesn't match"));
        }

        [Fact]
        public void SettingsAreReadFromTheServiceWithTheirChecksumAndKeptWhenTheServiceFails()
        {
            var available = true;
            using var service = SettingsService(() => Sha512(Json), () => available);
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(new ListLogger(), service.Uri));

            // Settings are fetched lazily. Nothing is acquired until the first lookup.
            Assert.False(wrapper.AcquiredRevitConfiguration());
            Assert.Equal("models-us", wrapper.GetS3BucketName("GLOBAL"));
            Assert.True(wrapper.AcquiredRevitConfiguration());

            // Once settings are held, a failing service does not drop them.
            available = false;
            Assert.Equal("gateway.us.test", wrapper.GetServiceEndpoint("GLOBAL", RevitCloudClientSettingsWrapper.GatewayServiceName).Host);
        }

        [Fact]
        public void ResponseWithoutChecksumHeaderIsRefusedAtOnce()
        {
            var requests = 0;
            using var service = SettingsService(() => null, () => true, () => Interlocked.Increment(ref requests));
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(null, service.Uri));

            Assert.Null(wrapper.GetRevitConfiguration());
            // A missing checksum header is refused after one request, with no retry.
            Assert.Equal(1, requests);
        }

        [Fact]
        public void WrongChecksumIsRetriedThenRefused()
        {
            var requests = 0;
            using var service = SettingsService(() => Sha512("something else"), () => true, () => Interlocked.Increment(ref requests));
            var logger = new ListLogger();
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(logger, service.Uri));

            Assert.Null(wrapper.GetRevitConfiguration());
            // A wrong checksum is tried 6 times in all before the settings are refused.
            Assert.Equal(6, requests);
            Assert.Contains(logger.Messages, m => m.Contains("Fail to pass checksum"));
            Assert.False(wrapper.AcquiredRevitConfiguration());
        }
    
        [Fact]
        public void TooManyRequestsIsRetriedAndOtherClientErrorsAreNot()
        {
            var requests = 0;
            using var service = new LoopbackServer(context =>
                context.Response.StatusCode = Interlocked.Increment(ref requests) == 1 ? 429 : 404);
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(null, service.Uri));

            Assert.Null(wrapper.GetRevitConfiguration());
            Assert.Equal(2, requests);
        }

        [Fact]
        public void AServiceThatHangsIsCutOffByTheTimeout()
        {
            using var service = new LoopbackServer(context => Thread.Sleep(TimeSpan.FromSeconds(40)));
            using var wrapper = new RevitCloudClientSettingsWrapper(
                RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(null, service.Uri));
            var started = DateTime.UtcNow;

            Assert.Null(wrapper.GetRevitConfiguration());
            // The handler sleeps 40 seconds, so finishing within 30 shows the client gave up on
            // its own timeout.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void RefreshKeepsTheOldSettingsWhenTheNewOnesCannotBeHad()
        {
            // The handler reads these locals on each request, so changing them changes the next
            // reply.
            var json = Json;
            var checksummed = true;
            using var service = new LoopbackServer(context =>
            {
                var body = Encoding.UTF8.GetBytes(json);
                if (checksummed)
                {
                    context.Response.Headers["x-amz-meta-ads-sha512"] = Sha512(json);
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
            });
            using var client = new Autodesk.C4R.PAC.Core.PacConfigClient();
            client.Init(service.Uri);

            json = Json.Replace("models-us", "models-new").Replace("gateway.us.test", "gateway.new.test");
            checksummed = false;
            // The new settings come without a checksum, so the refresh keeps the old ones.
            client.Refresh();
            Assert.Equal("gateway.us.test", client.GetGatewayServiceEndpoint("GLOBAL").Host);

            checksummed = true;
            // With the checksum back, the refresh takes the new settings.
            client.Refresh();
            Assert.Equal("gateway.new.test", client.GetGatewayServiceEndpoint("GLOBAL").Host);
        }
    }
}
