using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// The activities of the desktop client, observed by the strategies, and the breadcrumb: the
    /// models known to the cache, kept in the file "breadcrumb" of the cache root, one activity a
    /// line.
    /// </summary>
    public class ActivityManager : IObservable<ActivityInfo>
    {
        public const string BreadcrumbFileName = "breadcrumb";

        private readonly ConcurrentDictionary<Guid, IObserver<ActivityInfo>> observers = new ConcurrentDictionary<Guid, IObserver<ActivityInfo>>();
        private readonly List<ActivityInfo> breadcrumb = new List<ActivityInfo>();
        private readonly IExecutionContext context = ApplicationServices.Context.CreateChildContext();

        public static ActivityManager Instance { get; } = new ActivityManager();

        public IDisposable Subscribe(IObserver<ActivityInfo> observer)
        {
            var key = Guid.NewGuid();
            observers[key] = observer;
            return new Unsubscriber<ActivityInfo>(observers, key);
        }

        /// <summary>
        /// Hands the activity to every observer; one observer's failure is logged and does not stop
        /// the others.
        /// </summary>
        public void Publish(ActivityInfo activity)
        {
            foreach (var observer in observers.Values)
            {
                try
                {
                    observer.OnNext(activity);
                }
                catch (Exception e)
                {
                    context.GetLogger().Error($"Failed to hand {activity} to {observer}.", e);
                }
            }
        }

        /// <summary>
        /// Tells every observer that no more activities come.
        /// </summary>
        public void Complete()
        {
            foreach (var observer in observers.Values)
            {
                observer.OnCompleted();
            }
        }

        /// <summary>
        /// Adds the activity to the breadcrumb, once, and rewrites the breadcrumb file.
        /// </summary>
        public void UpdateBreadCrumb(ActivityInfo activity)
        {
            lock (breadcrumb)
            {
                if (!breadcrumb.Contains(activity))
                {
                    breadcrumb.Add(activity);
                }
                var root = PacCacheManager.Instance.RootCachePath;
                if (!string.IsNullOrEmpty(root))
                {
                    Directory.CreateDirectory(root);
                    File.WriteAllLines(Path.Combine(root, BreadcrumbFileName), breadcrumb.Select(a => $"{a.Activity}|{a.ActivityContext}"));
                }
            }
        }
    }
}
