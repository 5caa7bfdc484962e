using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.Client.Helper;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Xunit;

namespace Backend.Tests.Model
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
    /// removes.
    /// </summary>
    public sealed class VersionCacheTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory("pac-cache-").FullName;
        private readonly Guid model = Guid.NewGuid();

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Only the number and the episode vary; the second GUID of the check info is always
        /// Invalid here.
        /// </summary>
        private static ModelVersion Version(int number, Guid episode) =>
            new ModelVersion(new VersionNumber(number), new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(episode)), GUIDValue.Invalid));

        /// <summary>
        /// A map of versions, each with one resource file named after it, laid out in the cache folder.
        /// </summary>
        private ModelDataResourceMap Map(params (int number, Guid episode)[] versions)
        {
            var map = new ModelDataResourceMap();
            foreach (var (number, episode) in versions)
            {
                // The name includes the episode, so a rolled-back version 2 gets a different file
                // from the original version 2.
                var name = $"v{number}-{episode:N}.dat";
                File.WriteAllText(Path.Combine(root, name), "data");
                var info = new ModelDataResourceInfo(new ModelDataResourceId(ModelDataResourceType.ElementTable, (uint)number), 1) { ResourceFileName = name };
                map[Version(number, episode)] = new List<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>
                {
                    new KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>(info, new ModelDataResourceMetadata(4))
                };
            }
            return map;
        }

        /// <summary>
        /// The manager keeps its version list in "&lt;model&gt;.ver" in the root folder.
        /// </summary>
        private string VerFile => Path.Combine(root, model + ".ver");

        private int DataFiles => Directory.GetFiles(root, "*.dat").Length;

        [Fact]
        public void AppendedVersionsAreKeptAndClearDeletesEveryResource()
        {
            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid(), g3 = Guid.NewGuid();
            // The last argument lists the folders that hold the resource files, which here is the
            // root itself.
            var manager = PACHelper.GetCacheModelManager(root, model, new[] { root });

            manager.Append(Map((1, g1)));
            manager.Append(Map((2, g2), (3, g3)));

            Assert.Equal(3, manager.LatestVersion.Version.Version);
            Assert.Equal(g3, manager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID);
            // A new manager on the same folder reads back version 3, so appends are persisted.
            Assert.Equal(3, PACHelper.GetCacheModelManager(root, model, new[] { root }).LatestVersion.Version.Version);
            var provider = PACHelper.GetCacheModelProvider(root, model, new[] { Version(1, g1), Version(2, g2), Version(3, g3), Version(4, g3) });
            Assert.True(provider.HasVersion(Version(1, g1)));
            Assert.True(provider.HasVersion(Version(3, g3)));
            // A version is known only if both the number and the episode match the cache. Version
            // 2 was cached with g2, not g3.
            Assert.False(provider.HasVersion(Version(2, g3)));
            // Being in the list handed to the provider is not enough; version 4 was never cached.
            Assert.False(provider.HasVersion(Version(4, g3)));

            manager.Clear();

            Assert.Null(manager.LatestVersion);
            Assert.False(File.Exists(VerFile));
            Assert.Equal(0, DataFiles);
        }

        [Fact]
        public void RemovingObsoleteVersionsCutsTheCacheAtTheFirstChangedVersion()
        {
            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid(), g3 = Guid.NewGuid(), rolledBack = Guid.NewGuid();
            var manager = PACHelper.GetCacheModelManager(root, model, new[] { root });
            manager.Append(Map((1, g1), (2, g2), (3, g3)));

            // The new history agrees on version 1 but has another episode at version 2. The cache
            // is therefore cut from version 2 onward.
            manager.RemoveObsolete(Map((1, g1), (2, rolledBack)));

            Assert.Equal(1, manager.LatestVersion.Version.Version);
            // With one version left, the file is 4 + 24 = 28 bytes.
            Assert.Equal(sizeof(int) + 24, new FileInfo(VerFile).Length);
            // The resources of versions 2 and 3 are gone; version 1 and the new map's own files stay.
            Assert.True(File.Exists(Path.Combine(root, $"v1-{g1:N}.dat")));
            Assert.False(File.Exists(Path.Combine(root, $"v2-{g2:N}.dat")));
            Assert.False(File.Exists(Path.Combine(root, $"v3-{g3:N}.dat")));

            // After the cut, appending continues on top of version 1.
            manager.Append(Map((2, rolledBack)));
            Assert.Equal(rolledBack, manager.LatestVersion.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID);
            Assert.True(PACHelper.GetCacheModelProvider(root, model, new[] { Version(1, g1) }).HasVersion(Version(1, g1)));
        }

        [Fact]
        public void RemovingWithMatchingHistoryKeepsEverything()
        {
            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid();
            var manager = PACHelper.GetCacheModelManager(root, model, new[] { root });
            manager.Append(Map((1, g1), (2, g2)));
            var length = new FileInfo(VerFile).Length;

            manager.RemoveObsolete(Map((1, g1), (2, g2)));
            // A manager for a model with no cache file must neither throw nor touch this model's
            // files.
            PACHelper.GetCacheModelManager(root, Guid.NewGuid(), new[] { root }).RemoveObsolete(Map((1, g1)));

            Assert.Equal(2, manager.LatestVersion.Version.Version);
            Assert.Equal(length, new FileInfo(VerFile).Length);
            // Map writes its files again under the same names, so the count stays at 2 unless
            // something was deleted.
            Assert.Equal(2, DataFiles);
        }

        [Fact]
        public void ManagerRefusesMissingPaths()
        {
            // An empty path array is refused in the same way as a null one.
            Assert.Throws<ArgumentNullException>(() => PACHelper.GetCacheModelManager(root, model, new string[0]));
            Assert.Throws<ArgumentNullException>(() => PACHelper.GetCacheModelProvider(root, model, null));
        }

        [Fact]
        public void MaxModelVersionSortsAboveEveryVersion()
        {
            // -1 lies below any ordinary version number.
            var lowest = Version(-1, Guid.NewGuid());

            Assert.True(ModelVersion.MaxModelVersion.CompareTo(lowest) > 0);
            Assert.True(lowest.CompareTo(ModelVersion.MaxModelVersion) < 0);
            Assert.True(new VersionNumber(int.MaxValue).CompareTo(new VersionNumber(-1)) > 0);
            // The first part of a version number decides before the second, so 2.0 is above 1.5.
            Assert.True(new VersionNumber(2, 0).CompareTo(new VersionNumber(1, 5)) > 0);
            var map = new ModelDataResourceMap();
            map[ModelVersion.MaxModelVersion] = null;
            map[lowest] = null;
            // The map is ordered by version, so lowest comes first although it was inserted after
            // the maximum. Null values are allowed.
            Assert.Same(lowest, map.Keys.First());
        }
    }
}
