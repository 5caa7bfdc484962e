using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// The cache folder: models, their episode folders and resource files, addressed by keys
    /// relative to the root (a rooted key is used as it is). Its limits and timings are the
    /// appSettings of the same names, with defaults.
    /// </summary>
    public class PacCacheManager : ICacheManager
    {
        /// <summary>
        /// Held while a model's version file is changed.
        /// </summary>
        public static readonly object versionFileLock = new object();

        public static ICacheManager Instance { get; } = new PacCacheManager();

        public PacCacheManager()
        {
            DiskCacheLimitMB = Setting(nameof(DiskCacheLimitMB), 10240);
            TrimPercentage = Setting(nameof(TrimPercentage), 20);
            TrimFrequencySec = Setting(nameof(TrimFrequencySec), 3600);
            ExpireTimeAfterHitMin = Setting(nameof(ExpireTimeAfterHitMin), 60);
            QueueDepth = Setting(nameof(QueueDepth), 20);
            CacheItemTTLHours = Setting(nameof(CacheItemTTLHours), 720);
            RevisionFetchLimit = Setting(nameof(RevisionFetchLimit), 10);
            PollFrequencySec = Setting(nameof(PollFrequencySec), 300);
            MaxPollFrequencySecRandomBuffer = Setting(nameof(MaxPollFrequencySecRandomBuffer), 60);
            ShowSystemTray = bool.TryParse(ConfigurationManager.AppSettings[nameof(ShowSystemTray)], out var show) && show;
        }

        private static int Setting(string name, int fallback) =>
            int.TryParse(ConfigurationManager.AppSettings[name], out var value) ? value : fallback;

        public string RootCachePath { get; private set; }
        public int DiskCacheLimitMB { get; }
        public int TrimPercentage { get; }
        public int TrimFrequencySec { get; }
        public int ExpireTimeAfterHitMin { get; }
        public int QueueDepth { get; }
        public int CacheItemTTLHours { get; }
        public int RevisionFetchLimit { get; }
        public int PollFrequencySec { get; }
        public int MaxPollFrequencySecRandomBuffer { get; }
        public bool ShowSystemTray { get; }

        public event Action<string> OnRemoveModelEventHandler;

        public void Init(string rootCachePath)
        {
            RootCachePath = Path.GetFullPath(rootCachePath);
            Directory.CreateDirectory(RootCachePath);
        }

        public string CreateCachePathKey(string model, string episode, string resource) => Path.Combine(model, episode, resource);

        private string FullPath(string cachePathKey) => Path.Combine(RootCachePath, cachePathKey);

        /// <summary>
        /// Moves the file into the cache under the key, replacing what is there.
        /// </summary>
        public bool MoveExisting(string cachePathKey, string existingFile)
        {
            if (!File.Exists(existingFile))
            {
                return false;
            }
            var target = FullPath(cachePathKey);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Move(existingFile, target, true);
            return true;
        }

        /// <summary>
        /// The cached file, or null when the key holds none.
        /// </summary>
        public Stream Get(string cachePathKey)
        {
            var path = FullPath(cachePathKey);
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) : null;
        }

        public bool Contains(string cachePathKey) => File.Exists(FullPath(cachePathKey)) || Directory.Exists(FullPath(cachePathKey));

        /// <summary>
        /// Deletes the file or folder of the key and returns its path, or null when there was none.
        /// Removing a folder tells OnRemoveModelEventHandler.
        /// </summary>
        public string Remove(string cachePathKey)
        {
            var path = FullPath(cachePathKey);
            if (File.Exists(path))
            {
                File.Delete(path);
                return path;
            }
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                OnRemoveModelEventHandler?.Invoke(cachePathKey);
                return path;
            }
            return null;
        }

        /// <summary>
        /// When the cached resource files take more than the capacity (bytes), deletes the least recently
        /// used until they take at most the capacity less the percentage. True when files were
        /// deleted.
        /// </summary>
        public bool Trim(int percent, long capacity)
        {
            var files = new DirectoryInfo(RootCachePath).GetFiles("*", SearchOption.AllDirectories)
                .Where(f => f.Name != ActivityManager.BreadcrumbFileName && f.Extension != ".ver" && f.Extension != ".res")
                .OrderBy(f => f.LastAccessTimeUtc > f.LastWriteTimeUtc ? f.LastAccessTimeUtc : f.LastWriteTimeUtc)
                .ToList();
            var size = files.Sum(f => f.Length);
            if (size <= capacity)
            {
                return false;
            }
            var target = capacity * (100 - percent) / 100;
            foreach (var file in files)
            {
                if (size <= target)
                {
                    break;
                }
                size -= file.Length;
                file.Delete();
            }
            return true;
        }

        public void Dispose()
        {
        }
    }
}
