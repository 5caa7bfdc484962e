using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Revit.RS.Common.Client.Helper;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// What the desktop client calls. An activity is handed to the strategies observing the
    /// activity manager; a BeginSync starts an on-demand fetch beside the client's sync. Contexts:
    /// "project|model|region[|forge project|version urn]" for Touch, OpenModel, CloseModel, EndSync;
    /// "project|model|stream|region" for RequestStream;
    /// "project|model|major|minor|episode|client model|read option|region[|version urn]" for BeginSync.
    /// </summary>
    public class PacService : IPacService
    {
        private readonly IExecutionContext _context;

        public PacService(IExecutionContext context)
        {
            _context = context;
        }

        public void SendActivity(string activity, string context)
        {
            if (!Enum.TryParse<Activity>(activity, false, out var parsed) || !Enum.IsDefined(typeof(Activity), parsed) || int.TryParse(activity, out _))
            {
                _context.GetLogger().Warn($"Ignored unknown activity \"{activity}\".");
                return;
            }
            if (string.IsNullOrWhiteSpace(context))
            {
                _context.GetLogger().Warn($"Ignored activity {parsed} without a context.");
                return;
            }
            var info = new ActivityInfo(parsed, context);
            if (PacUtils.IsRevitVersionEarlierThan2021(info))
            {
                _context.GetLogger().Warn($"Ignored activity {info} of a client older than 2021.");
                return;
            }

            _context.GetLogger().Info($"Activity {info}");
            ActivityManager.Instance.Publish(info);
            if (parsed == Activity.BeginSync)
            {
                StartOndemandFetch(info);
            }
        }

        private void StartOndemandFetch(ActivityInfo info)
        {
            var strategy = _context.CreateOndemandStrategy(info.Field(0), info.Field(1), info.Field(2), info.Field(3), info.Field(4), info.Field(5),
                info.Field(6), info.Field(7), info.Field(8));
            var subscription = ActivityManager.Instance.Subscribe(strategy);
            Task.Run(() =>
            {
                try
                {
                    strategy.Execute();
                }
                finally
                {
                    subscription.Dispose();
                    strategy.Dispose();
                }
            });
        }

        /// <summary>
        /// The cached resource: from the episode of the model's latest cached version when it
        /// holds it, else the one written last. Null when the cache holds none.
        /// </summary>
        public Stream GetStream(string project, string model, string stream)
        {
            var modelFolder = Path.Combine(PacCacheManager.Instance.RootCachePath, model);
            if (!Guid.TryParse(model, out var modelGuid) || !Directory.Exists(modelFolder) || stream.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }
            var latest = PACHelper.GetCacheModelManager(modelFolder, modelGuid, new[] { modelFolder }).LatestVersion;
            var candidates = Directory.GetDirectories(modelFolder)
                .Select(episode => Path.Combine(episode, stream))
                .Where(File.Exists)
                .OrderByDescending(path => latest != null && Path.GetFileName(Path.GetDirectoryName(path)) == latest.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID.ToString())
                .ThenByDescending(File.GetLastWriteTimeUtc)
                .ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
            var key = PacCacheManager.Instance.CreateCachePathKey(model, Path.GetFileName(Path.GetDirectoryName(candidates[0])), stream);
            return PacCacheManager.Instance.Get(key);
        }
    }
}
