using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Autodesk.C4R.AdWebServicesInterop;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Pac
{
    /// <summary>
    /// The running cache service: its settings (the program's configuration file), the config
    /// client and cache set up, the application registered, the breadcrumb of the cache handed to
    /// the polling strategy, which runs at the cache manager's poll frequency, and IPacService
    /// served on its address.
    /// </summary>
    public sealed class PacHost : IDisposable
    {
        private readonly IExecutionContext context = ApplicationServices.Context;
        private IPacStrategy polling;
        private IDisposable subscription;
        private Timer timer;
        private PacServiceEndpoint endpoint;
        private int polls;

        public string ServiceUrl { get; private set; }

        public void Start(NameValueCollection settings)
        {
            Environment.SetEnvironmentVariable(ManagedAdWebServices.TokenVariable, settings["SignInToken"]);
            Environment.SetEnvironmentVariable(ManagedAdWebServices.UserIdVariable, settings["SignInUserId"]);

            PacConfigClient.Instance.Init(string.IsNullOrEmpty(settings["SettingsUri"]) ? null : new Uri(settings["SettingsUri"]));
            PacCacheManager.Instance.Init(Path.GetFullPath(settings["CacheRoot"] ?? "pac-cache"));
            ApplicationServices.Instance.RegisterApplication<PacApplication>(new Dictionary<string, object>());

            polling = context.CreatePollingStrategy();
            subscription = ActivityManager.Instance.Subscribe(polling);
            foreach (var activity in new CacheWorker().CreateBreadcrumb())
            {
                polling.OnNext(activity);
            }

            var cache = PacCacheManager.Instance;
            var period = TimeSpan.FromSeconds(cache.PollFrequencySec + new Random().Next(cache.MaxPollFrequencySecRandomBuffer + 1));
            timer = new Timer(_ => Poll(), null, TimeSpan.Zero, period);

            ServiceUrl = settings["ServiceUrl"];
            endpoint = new PacServiceEndpoint(ServiceUrl, new PacService(context), context);
            context.GetLogger().Info($"PAC serves IPacService at {ServiceUrl}, caches in {cache.RootCachePath}, polls every {period.TotalSeconds} s.");
        }

        /// <summary>
        /// One poll at a time; a poll that is still running when the next is due is skipped.
        /// </summary>
        private void Poll()
        {
            if (Interlocked.Exchange(ref polls, 1) == 1)
            {
                return;
            }
            try
            {
                polling.Execute();
            }
            catch (Exception e)
            {
                context.GetLogger().Error("Polling failed.", e);
            }
            finally
            {
                Interlocked.Exchange(ref polls, 0);
            }
        }

        public void Dispose()
        {
            endpoint?.Dispose();
            timer?.Dispose();
            ActivityManager.Instance.Complete();
            subscription?.Dispose();
            context.GetLogger().Info("PAC stopped.");
        }
    }
}
