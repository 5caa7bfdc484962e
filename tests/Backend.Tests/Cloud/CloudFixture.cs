using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CloudService;
using Xunit;

namespace Backend.Tests.Cloud
{
    /// <summary>
    /// The cloud stand-in on a free loopback port, serving a copy of its shipped data folder.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public const string Project = "6f1c8a52-3d1e-4b7a-9a43-1b2c3d4e5f60";
        public static readonly Guid ModelA = new Guid("0b6f6a1e-58c4-4a57-9d0b-8a1e2f3c4d5e");
        public static readonly Guid ModelB = new Guid("7c3d2e1f-4a5b-4c6d-8e9f-0a1b2c3d4e5f");

        private readonly CloudHost host;

        public CloudFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var shipped = CloudSettings.Load(Path.Combine(TestRoot.Repository, "stubs", "CloudService", "cloudservice.json"));
            Settings = new CloudSettings
            {
                Url = $"http://127.0.0.1:{port}/",
                DataFolder = Directory.CreateTempSubdirectory("cloud-data-").FullName,
                Token = shipped.Token,
                UserId = shipped.UserId,
                SigningKey = shipped.SigningKey,
                UriLifetimeSeconds = shipped.UriLifetimeSeconds
            };
            CopyFolder(shipped.DataFolder, Settings.DataFolder);
            host = new CloudHost(Settings);
            host.Start();
        }

        public CloudSettings Settings { get; }

        public int Port => Settings.BaseUri.Port;

        public string ModelFolder(Guid model) => Path.Combine(Settings.DataFolder, Project, model.ToString());

        /// <summary>
        /// A new model in the data folder with the versions of the given one.
        /// </summary>
        public Guid CloneModel(Guid model)
        {
            var clone = Guid.NewGuid();
            CopyFolder(ModelFolder(model), ModelFolder(clone));
            return clone;
        }

        /// <summary>
        /// Adds a version with the given resource files to a model; returns its episode.
        /// </summary>
        public Guid AddVersion(Guid model, int number, params string[] files)
        {
            var episode = Guid.NewGuid();
            var folder = Path.Combine(ModelFolder(model), $"{number}-{episode}");
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), $"{file} of version {number}");
            }
            return episode;
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Dispose()
        {
            host.Dispose();
            Directory.Delete(Settings.DataFolder, true);
        }
    }

    /// <summary>
    /// Tests that call the model service share the proxies' static Authorization header and the
    /// cache service's singletons, so they run one at a time.
    /// </summary>
    [CollectionDefinition("ModelService", DisableParallelization = true)]
    public class ModelServiceCollection : ICollectionFixture<PacFixture>
    {
    }
}
