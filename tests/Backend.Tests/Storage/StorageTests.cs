using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Autodesk.Dorvanex.Net.Http;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;
using Xunit;

namespace Backend.Tests.Storage
{
    [Collection("S3")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates an instance per test, so each test gets its own folder and fresh project
        /// and model ids. Keys then never meet in the shared buckets.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory("storage-").FullName;
        private readonly Guid project = Guid.NewGuid();
        private readonly Guid model = Guid.NewGuid();

        public void Dispose() => Directory.Delete(work, true);

        /// <summary>
        /// Requests of the file-system provider keep their data in this test's folder.
        /// </summary>
        private T Scoped<T>(string provider, T request) where T : IRequest
        {
            // Only the file-system provider is pointed at a folder. S3 requests keep their default
            // bucket.
            if (provider == "fileSystem")
            {
                request.Metadata[MetadataTags.DataLocation] = Path.Combine(work, "store");
            }
            return request;
        }

        [Theory]
        [InlineData("fileSystem")]
        [InlineData("S3")]
        public async Task EachProviderPutsGetsAndDeletesModelDataAndMessages(string provider)
        {
            var storage = ProviderFactory.CreateProvider(provider);
            var source = Path.Combine(work, "source.dat");
            File.WriteAllText(source, "file content");

            await storage.PutFileAsync(Scoped(provider, new PutModelDataRequest { ProjectId = project, ModelId = model, Key = "a.dat", ContentType = "application/octet-stream" }), source);
            await storage.PutStreamAsync(Scoped(provider, new PutModelDataRequest { ProjectId = project, ModelId = model, Key = "b.dat", ContentType = "application/octet-stream" }),
                new MemoryStream(Encoding.UTF8.GetBytes("stream content")));

            // The "copy" folder does not exist yet, so GetFileAsync has to create it.
            var copy = Path.Combine(work, "copy", "a.dat");
            await storage.GetFileAsync(Scoped(provider, new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "a.dat" }), copy);
            Assert.Equal("file content", File.ReadAllText(copy));
            using (var reader = new StreamReader(await storage.GetStreamAsync(Scoped(provider, new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "b.dat" }))))
            {
                Assert.Equal("stream content", reader.ReadToEnd());
            }

            var many = Path.Combine(work, "many");
            // Here the target folder is created beforehand. Each key in the mapping is written to
            // its own path.
            Directory.CreateDirectory(many);
            await storage.GetMultipleFilesAysnc(Scoped(provider, new GetMultipleModelDataToFilesRequest
            {
                ProjectId = project,
                ModelId = model,
                KeyPathMapping = new Dictionary<string, string> { { "a.dat", Path.Combine(many, "1") }, { "b.dat", Path.Combine(many, "2") } }
            }));
            Assert.Equal("file content", File.ReadAllText(Path.Combine(many, "1")));
            Assert.Equal("stream content", File.ReadAllText(Path.Combine(many, "2")));

            var requestId = Guid.NewGuid().ToString();
            // The key path begins with the request id and uses a backslash separator, on both
            // providers.
            await storage.PutMessageResultAsync(Scoped(provider, new PutMessageResultRequest { RequestId = requestId, KeyPath = $"{requestId}\\result.json", Json = "{\"ok\":true}" }));
            // Compared after Trim, so surrounding whitespace in the stored result does not fail
            // the check.
            Assert.Equal("{\"ok\":true}", (await storage.GetMessageResultAsync(Scoped(provider, new GetMessageResultRequest { RequestId = requestId, KeyPath = $"{requestId}\\result.json" }))).Trim());

            await storage.DeleteStreamAsync(Scoped(provider, new DeleteModelDataRequest { ProjectId = project, ModelId = model, Key = "a.dat" }));
            // Fetched to a new path, so the copy made earlier cannot make the call succeed. After
            // deletion it must throw.
            await Assert.ThrowsAnyAsync<Exception>(() => storage.GetFileAsync(Scoped(provider, new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "a.dat" }), copy + "2"));
        }

        [Fact]
        public async Task S3RequestsTakeBucketAndCredentialsFromTheirMetadata()
        {
            var storage = new S3DataStorage();
            var put = new PutModelDataRequest { ProjectId = project, ModelId = model, Key = "elsewhere.dat", ContentType = "text/plain" };
            // For S3 the data location names the bucket.
            put.Metadata[MetadataTags.DataLocation] = "other";
            await storage.PutStreamAsync(put, new MemoryStream(Encoding.UTF8.GetBytes("in other")));

            var inOther = new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "elsewhere.dat" };
            inOther.Metadata[MetadataTags.DataLocation] = "other";
            await storage.GetFileAsync(inOther, Path.Combine(work, "other.dat"));
            Assert.Equal("in other", File.ReadAllText(Path.Combine(work, "other.dat")));

            // Without the metadata the request goes to the default bucket, which does not hold
            // this key.
            await Assert.ThrowsAnyAsync<AmazonS3Exception>(() =>
                storage.GetFileAsync(new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "elsewhere.dat" }, Path.Combine(work, "models.dat")));
            var wrongKeys = new GetModelDataRequest { ProjectId = project, ModelId = model, Key = "elsewhere.dat" };
            wrongKeys.Metadata[MetadataTags.DataLocation] = "other";
            // Credentials from the metadata replace the default ones. The server refuses these.
            wrongKeys.Metadata[MetadataTags.TemporaryCredentials] = new BasicAWSCredentials("nobody", "nothing");
            await Assert.ThrowsAnyAsync<AmazonS3Exception>(() => storage.GetFileAsync(wrongKeys, Path.Combine(work, "refused.dat")));
        }

        [Fact]
        public async Task UriDownloadChecksTheMD5HeaderAndRefusesAStableMismatch()
        {
            var content = Encoding.UTF8.GetBytes("signed content");
            // Counts only the requests for "/bad".
            var gets = 0;
            using var server = new LoopbackServer(context =>
            {
                var good = context.Request.Url.AbsolutePath == "/good";
                if (!good) Interlocked.Increment(ref gets);
                // The header is the base64 MD5 of the body for "/good". For any other path it is
                // the hash of "other", a mismatch that stays the same on every retry.
                context.Response.Headers["x-amz-meta-md5"] = Convert.ToBase64String(MD5.HashData(good ? content : Encoding.UTF8.GetBytes("other")));
                context.Response.OutputStream.Write(content, 0, content.Length);
            });
            var storage = new S3DataStorage();
            var target = Path.Combine(work, "downloaded.dat");

            await storage.GetFileAsync(new GetDataRequest { Uri = new Uri(server.Uri, "good") }, target);
            Assert.Equal(content, File.ReadAllBytes(target));

            var refused = await Assert.ThrowsAsync<HttpRequestStatusException>(() => storage.GetFileAsync(new GetDataRequest { Uri = new Uri(server.Uri, "bad") }, target));
            // The bad URI is requested three times in all before the download is refused.
            Assert.Equal(3, gets);
            // The file from the good download at the same path is gone as well. A refused download
            // leaves nothing behind.
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void ProvidersAreChosenByNameSettingsAndRegistration()
        {
            Assert.IsType<FileSystemDataStorage>(ProviderFactory.CreateProvider("fileSystem"));
            Assert.IsType<S3DataStorage>(ProviderFactory.CreateDefaultProvider());

            // Reads the test host's configuration, which maps "fromConfig".
            ProviderFactory.Configure();
            Assert.IsType<FileSystemDataStorage>(ProviderFactory.CreateProvider("fromConfig"));

            var mapped = Path.Combine(work, "mapped.config");
            // A copy of the configuration with the name changed, so a mapping loaded from an
            // explicit file can be told apart.
            File.WriteAllText(mapped, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "testhost.dll.config")).Replace("\"fromConfig\"", "\"fromFile\""));
            ProviderFactory.Configure(mapped);
            Assert.IsType<FileSystemDataStorage>(ProviderFactory.CreateProvider("fromFile"));

            ProviderFactory.RegisterProvider("registered", typeof(S3DataStorage));
            Assert.IsType<S3DataStorage>(ProviderFactory.CreateProvider("registered"));
            // Subset, because registrations are static. Other tests in the same process can add
            // more names.
            Assert.Subset(new HashSet<string>(ProviderFactory.RegisteredProviders()), new HashSet<string> { "fileSystem", "S3", "fromConfig", "registered" });

            // A type that is not a storage provider cannot be registered.
            Assert.Throws<ArgumentException>(() => ProviderFactory.RegisterProvider("wrong", typeof(string)));
            Assert.Throws<ArgumentNullException>(() => ProviderFactory.RegisterProvider(null, typeof(S3DataStorage)));
            Assert.ThrowsAny<Exception>(() => ProviderFactory.CreateProvider("unknown"));
        }

        [Theory]
        [InlineData("fileSystem")]
        [InlineData("S3")]
        public async Task InvalidRequestsAreRefused(string provider)
        {
            var storage = ProviderFactory.CreateProvider(provider);

            // Missing ProjectId gives ArgumentException, missing Key gives ArgumentNullException.
            // An empty mapping is refused as well.
            await Assert.ThrowsAsync<ArgumentException>(() => storage.GetFileAsync(new GetModelDataRequest { ModelId = model, Key = "k" }, "x"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => storage.GetFileAsync(new GetModelDataRequest { ProjectId = project, ModelId = model }, "x"));
            await Assert.ThrowsAsync<ArgumentException>(() => storage.GetMultipleFilesAysnc(new GetMultipleModelDataToFilesRequest
                { ProjectId = project, ModelId = model, KeyPathMapping = new Dictionary<string, string>() }));
            await Assert.ThrowsAsync<ArgumentException>(() => storage.GetMessageResultAsync(new GetMessageResultRequest { RequestId = "not a guid" }));
            // A whitespace-only content type counts as invalid.
            await Assert.ThrowsAsync<ArgumentException>(() => storage.PutStreamAsync(new PutDataRequest { Key = "k", ContentType = " " }, new MemoryStream()));
            await Assert.ThrowsAsync<ArgumentException>(() => storage.GetStreamAsync(new GetDataRequest { Uri = new Uri("ftp://127.0.0.1/x") }));
            await Assert.ThrowsAsync<ArgumentNullException>(() => storage.DeleteStreamAsync(new DeleteDataRequest()));
        }
    }
}
