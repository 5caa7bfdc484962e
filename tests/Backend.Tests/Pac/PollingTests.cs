using System;
using System.IO;
using System.Linq;
using Autodesk.C4R.PAC.Core;
using Autodesk.Dorvanex;
using Autodesk.Revit.RS.Common.Client.Helper;
using Backend.Tests.Cloud;
using Microsoft.Practices.Unity;
using Xunit;

namespace Backend.Tests.Pac
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time. This matters because sign-in lives in
    /// process-wide environment variables shared with the other classes in this collection.
    /// </summary>
    [Collection("ModelService")]
    public class PollingTests
    {
        private readonly PacFixture pac;
        /// <summary>
        /// xUnit builds the collection fixture before it constructs the test class. So the
        /// container is already set up when this field initializer resolves the fetcher.
        /// </summary>
        private readonly IPollingFetcher fetcher = ApplicationServices.Context.Container.Resolve<IPollingFetcher>();

        public PollingTests(PacFixture pac)
        {
            this.pac = pac;
            // Some tests sign out or swap the token, so every test signs in again first.
            pac.SignIn(true);
            // Cleared so that Contains checks see only this test's messages.
            pac.Log.Clear();
        }

        /// <summary>
        /// 0 when nothing is cached yet, which happens when LatestVersion is null.
        /// </summary>
        private int LatestCached(Guid model) =>
            PACHelper.GetCacheModelManager(pac.ModelCache(model), model, new[] { pac.ModelCache(model) }).LatestVersion?.Version.Version ?? 0;

        [Fact]
        public void PollingFetchesNewVersionsIntoTheCache()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelA);

            // A poll asks for the fetch limit of the test settings, 2, past the cached version;
            // the first starts before version 1.
            Assert.True(fetcher.FetchStreams(pac.Metadata(model)));
            Assert.Equal(1, LatestCached(model));
            Assert.True(fetcher.FetchStreams(pac.Metadata(model)));
            Assert.Equal(3, LatestCached(model));
            // Nothing is newer than version 3, so a poll that fetches nothing returns false.
            Assert.False(fetcher.FetchStreams(pac.Metadata(model)));

            var episode = pac.Cloud.AddVersion(model, 4, "ElementStream.4");
            Assert.True(fetcher.FetchStreams(pac.Metadata(model)));
            Assert.Equal(4, LatestCached(model));
            Assert.Contains($"{episode}/ElementStream.4", pac.CachedFiles(model));
            // CachedFiles skips files lying directly in the model folder. Only files inside
            // episode folders are counted, summed here across the fetched versions.
            Assert.Equal(5 + 2 + 2 + 1, pac.CachedFiles(model).Length);
        }
    
        [Fact]
        public void AnUnauthorizedUserOrADeletedModelEmptiesTheModelsCache()
        {
            var refused = pac.Cloud.CloneModel(CloudFixture.ModelB);
            var deleted = pac.Cloud.CloneModel(CloudFixture.ModelB);
            Assert.True(fetcher.FetchStreams(pac.Metadata(refused)));
            Assert.True(fetcher.FetchStreams(pac.Metadata(deleted)));

            // A token the cloud does not accept. The refusal must also delete that model's cache.
            Environment.SetEnvironmentVariable(Autodesk.C4R.AdWebServicesInterop.ManagedAdWebServices.TokenVariable, "someone-else");
            Assert.False(fetcher.FetchStreams(pac.Metadata(refused)));
            // Restored before the second case, so that model fails because it was deleted, not
            // because of the token.
            pac.SignIn(true);
            Directory.Delete(pac.Cloud.ModelFolder(deleted), true);
            Assert.False(fetcher.FetchStreams(pac.Metadata(deleted)));

            Assert.False(Directory.Exists(pac.ModelCache(refused)));
            Assert.False(Directory.Exists(pac.ModelCache(deleted)));
            Assert.True(pac.Log.Contains($"is not authorized to access the model {refused}"));
            Assert.True(pac.Log.Contains($"Model {deleted} was deleted!"));
        }

        [Fact]
        public void ARolledBackModelLosesItsObsoleteVersionsThenFetchesTheNewHistory()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelA);
            fetcher.FetchStreams(pac.Metadata(model));
            fetcher.FetchStreams(pac.Metadata(model));
            Assert.Equal(3, LatestCached(model));

            // Folders are named by version number then "-". Removing version 3, adding a new
            // version 2 and removing the old one leaves a cloud history that diverges from the
            // cache after version 1.
            foreach (var version in Directory.GetDirectories(pac.Cloud.ModelFolder(model), "3-*"))
            {
                Directory.Delete(version, true);
            }
            pac.Cloud.AddVersion(model, 2, "ElementTable.0").ToString();
            // Oldest first, Take(1): this removes the original version 2 and keeps the one just
            // added.
            foreach (var version in Directory.GetDirectories(pac.Cloud.ModelFolder(model), "2-*").OrderBy(Directory.GetCreationTimeUtc).Take(1))
            {
                Directory.Delete(version, true);
            }

            // The poll that detects the rollback fetches nothing and trims the cache back to
            // version 1. Only the next poll fetches the new version 2.
            Assert.False(fetcher.FetchStreams(pac.Metadata(model)));
            Assert.True(pac.Log.Contains($"Model {model} was rolled back!"));
            Assert.Equal(1, LatestCached(model));

            Assert.True(fetcher.FetchStreams(pac.Metadata(model)));
            Assert.Equal(2, LatestCached(model));
        }

        [Fact]
        public void WithoutALoginNothingIsFetched()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            pac.SignIn(false);

            Assert.False(fetcher.FetchStreams(pac.Metadata(model)));

            Assert.Empty(pac.CachedFiles(model));
            Assert.True(pac.Log.Contains("No active A360 login at this time; skipping FetchStreams"));
        }

        [Fact]
        public void AControlledLinkIsReadAtItsTipVersion()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            // The URN names the model and version 1. The second URN names a model the cloud does
            // not have, so its tip lookup is answered NotFound.
            var link = new ControlledLinkInformation { ForgeProjectId = "b.project", VersionUrn = $"urn:local:model:{model}:version:1" };
            var unknown = new ControlledLinkInformation { ForgeProjectId = "b.project", VersionUrn = $"urn:local:model:{Guid.NewGuid()}:version:1" };

            Assert.True(fetcher.FetchStreams(pac.Metadata(model, link)));
            Assert.Equal(1, LatestCached(model));
            Assert.False(fetcher.FetchStreams(pac.Metadata(pac.Cloud.CloneModel(CloudFixture.ModelB), unknown)));
            Assert.True(pac.Log.Contains("Unable to get tip version. Status Code: NotFound"));
        }

        [Fact]
        public void AnOversizedReadSwitchesToTheStreamedProxy()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            var folder = Directory.GetDirectories(pac.Cloud.ModelFolder(model), "1-*").Single();
            // 12,000 empty files with 200-character name padding make the read too large. That
            // forces the QuotaExceededException path, while the download must still finish.
            var padding = new string('x', 200);
            for (var i = 100; i < 12100; i++)
            {
                File.WriteAllText(Path.Combine(folder, $"ElementStream.{i}.{padding}"), "");
            }

            // The result is not asserted. Only the fallback and the completion message in the log
            // are checked.
            fetcher.FetchStreams(pac.Metadata(model));

            Assert.True(pac.Log.Contains("QuotaExceededException happened when calling BeginReadData API"));
            Assert.True(pac.Log.Contains("PAC finished downloading resources from server."));
        }
    }
}
