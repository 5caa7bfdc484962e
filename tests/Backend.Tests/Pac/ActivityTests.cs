using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.Dorvanex;
using Backend.Tests.Cloud;
using Xunit;

namespace Backend.Tests.Pac
{
    /// <summary>
    /// Tests in this collection share one PacFixture and run one after another.
    /// </summary>
    [Collection("ModelService")]
    public class ActivityTests
    {
        private readonly PacFixture pac;
        private readonly PacService service = new PacService(ApplicationServices.Context);

        public ActivityTests(PacFixture pac)
        {
            this.pac = pac;
            pac.SignIn(true);
            // Cleared so Log.Contains checks only see this test's output.
            pac.Log.Clear();
        }

        /// <summary>
        /// Version folders are named "{version}-{episode}". Split keeps everything after the first
        /// dash, and Single throws unless exactly one folder matches.
        /// </summary>
        private string EpisodeOf(Guid model, int version) =>
            Path.GetFileName(Directory.GetDirectories(pac.Cloud.ModelFolder(model), $"{version}-*").Single()).Split('-', 2)[1];

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds, then checks once more.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void BreadcrumbHoldsTheCollaborationCacheModelsThatPacAlsoCaches()
        {
            var appData = Directory.CreateTempSubdirectory("appdata-").FullName;
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Points the worker at a temporary collaboration cache. The finally block restores the
            // variable and deletes the folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
            try
            {
                var project = Guid.NewGuid();
                Guid cachedByBoth = Guid.NewGuid(), collaborationOnly = Guid.NewGuid();
                var users = Path.Combine(appData, "Autodesk", "Revit", "Autodesk Revit 2021", "CollaborationCache");
                // Two users cache the same model, yet the breadcrumb must list it only once.
                foreach (var (user, model) in new[] { ("user1", cachedByBoth), ("user2", cachedByBoth), ("user1", collaborationOnly) })
                {
                    Directory.CreateDirectory(Path.Combine(users, user, project.ToString()));
                    File.WriteAllText(Path.Combine(users, user, project.ToString(), model + ".rvt"), "");
                }
                // A folder whose name is not a project Guid must be skipped.
                Directory.CreateDirectory(Path.Combine(users, "user1", "not-a-project"));
                // Only this model is also in the PAC cache, so collaborationOnly must be left out.
                Directory.CreateDirectory(pac.ModelCache(cachedByBoth));

                var breadcrumb = new CacheWorker().CreateBreadcrumb();

                var touch = new ActivityInfo(Activity.Touch, $"{project}|{cachedByBoth}|{PacUtils.DefaultRegion}");
                Assert.Equal(new[] { touch }, breadcrumb);
                // The default region is written as "US" in the breadcrumb file.
                Assert.Contains($"Touch|{project}|{cachedByBoth}|US", File.ReadAllLines(Path.Combine(pac.CacheRoot, ActivityManager.BreadcrumbFileName)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void SentActivitiesReachThePollingStrategyAndBadOnesAreIgnored()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            var polling = ApplicationServices.Context.CreatePollingStrategy();
            using (ActivityManager.Instance.Subscribe(polling))
            {
                // The first three activities are malformed and must be logged and ignored. Only
                // the full OpenModel context leads to a fetch.
                service.SendActivity("Dance", $"{CloudFixture.Project}|{model}|US");
                service.SendActivity("OpenModel", " ");
                service.SendActivity("RequestStream", $"{CloudFixture.Project}|{model}|ElementTable.0");
                service.SendActivity("OpenModel", $"{CloudFixture.Project}|{model}|US");
                // Runs while the model is open, before CloseModel is sent.
                polling.Execute();
                service.SendActivity("CloseModel", $"{CloudFixture.Project}|{model}|US");
            }

            Assert.Contains(pac.CachedFiles(model), f => f.EndsWith("/GlobalData.0"));
            Assert.True(pac.Log.Contains("Ignored unknown activity \"Dance\""));
            Assert.True(pac.Log.Contains("Ignored activity OpenModel without a context"));
            Assert.True(pac.Log.Contains("of a client older than 2021"));
        }

        [Fact]
        public void GetStreamReturnsTheLatestCachedResource()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelB);
            var fetcher = (IPollingFetcher)ApplicationServices.Context.Container.Resolve(typeof(IPollingFetcher), null);
            fetcher.FetchStreams(pac.Metadata(model));
            // After two fetches the stream must come from the version 2 episode folder.
            fetcher.FetchStreams(pac.Metadata(model));

            using (var stream = service.GetStream(CloudFixture.Project, model.ToString(), "ElementTable.0"))
            using (var reader = new StreamReader(stream))
            {
                Assert.StartsWith("ElementTable.0 of ", reader.ReadToEnd());
                Assert.Contains($"/{EpisodeOf(model, 2)}/", ((FileStream)stream).Name);
            }
            // An unknown resource or model yields null, not an exception.
            Assert.Null(service.GetStream(CloudFixture.Project, model.ToString(), "Missing.0"));
            Assert.Null(service.GetStream(CloudFixture.Project, Guid.NewGuid().ToString(), "ElementTable.0"));
        }

        [Fact]
        public void BeginSyncFetchesOnDemandWhatTheClientDidNotAskFor()
        {
            var model = pac.Cloud.CloneModel(CloudFixture.ModelA);
            var episode1 = EpisodeOf(model, 1);

            service.SendActivity("BeginSync", $"{CloudFixture.Project}|{model}|-1|1|{episode1}|{Guid.Empty}|AllResources|US");

            Assert.True(Eventually(() => pac.Log.Contains("End on-demand strategy.")));
            // .ver and .res files are excluded from the resource count.
            Assert.Equal(4, pac.CachedFiles(model).Count(f => !f.EndsWith(".ver") && !f.EndsWith(".res")));
        }

        private void RunOndemand(Guid model, params string[] requestedByClient)
        {
            // Same context as the BeginSync activity: project, model, -1, 1, episode, empty Guid,
            // resource set, region.
            var strategy = ApplicationServices.Context.CreateOndemandStrategy(CloudFixture.Project, model.ToString(), "-1", "1",
                EpisodeOf(model, 1), Guid.Empty.ToString(), "AllResources", "US", null);
            using (ActivityManager.Instance.Subscribe(strategy))
            {
                foreach (var stream in requestedByClient)
                {
                    // Published before Execute so the strategy knows what the client already
                    // fetched.
                    ActivityManager.Instance.Publish(new ActivityInfo(Activity.RequestStream, $"{CloudFixture.Project}|{model}|{stream}|US"));
                }
                strategy.Execute();
            }
        }

        [Fact]
        public void OnDemandFetchSkipsTheClientsOwnDownloadsAndStopsOnceTheyHaveConverged()
        {
            var partly = pac.Cloud.CloneModel(CloudFixture.ModelA);
            var converged = pac.Cloud.CloneModel(CloudFixture.ModelA);

            // The client took HistoryTable.0 and ElementStream.3, so only the other two version 2
            // resources should be fetched.
            RunOndemand(partly, "HistoryTable.0", "ElementStream.3");
            // The client asked for all four, so nothing should be cached.
            RunOndemand(converged, "ElementTable.0", "ElementStream.2", "HistoryTable.0", "ElementStream.3");

            Assert.Equal(new[] { $"{EpisodeOf(partly, 2)}/ElementStream.2", $"{EpisodeOf(partly, 2)}/ElementTable.0" }.OrderBy(f => f),
                pac.CachedFiles(partly).Where(f => !f.EndsWith(".ver") && !f.EndsWith(".res")));
            Assert.DoesNotContain(pac.CachedFiles(converged), f => !f.EndsWith(".ver") && !f.EndsWith(".res"));
            Assert.True(pac.Log.Contains($"On-demand read of episode {EpisodeOf(partly, 3)}: 0 of 0 resources downloaded."));
        }
    }
}
