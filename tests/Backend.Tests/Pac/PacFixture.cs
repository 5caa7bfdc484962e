using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.C4R.AdWebServicesInterop;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Backend.Tests.Cloud;
using Microsoft.Practices.Unity;

namespace Backend.Tests
{
    /// <summary>
    /// The cache service as its start sets it up, against the cloud stand-in: signed in, the config
    /// client reading the stand-in's settings, a cache root of its own, the application registered,
    /// and a logger that keeps what is written.
    /// </summary>
    public sealed class PacFixture : IDisposable
    {
        /// <summary>
        /// Keeps every written line in memory so tests can search the log. All levels are enabled,
        /// so nothing is filtered out before it is stored.
        /// </summary>
        public class ListLog : AbstractLog
        {
            private readonly List<string> lines = new List<string>();

            public ListLog() : base("test")
            {
            }

            public override bool IsDebugEnabled => true;
            public override bool IsInfoEnabled => true;
            public override bool IsWarnEnabled => true;
            public override bool IsErrorEnabled => true;
            public override bool IsFatalEnabled => true;

            protected override void WriteInternal(LogLevel level, object message, Exception exception)
            {
                // Service threads may write while a test reads, so every access to the list takes
                // this same lock.
                lock (lines) lines.Add($"{level} {message} {exception?.Message}");
            }

            public bool Contains(string text)
            {
                lock (lines) return lines.Any(l => l.Contains(text));
            }

            public string[] Lines()
            {
                // Returns a copy, so callers can enumerate it while logging goes on.
                lock (lines) return lines.ToArray();
            }

            public void Clear()
            {
                lock (lines) lines.Clear();
            }
        }

        public PacFixture()
        {
            Cloud = new CloudFixture();
            // Needs Cloud, because the token and user id come from its settings.
            SignIn(true);
            // Registered ahead of the Init calls below, so an ILog resolved from the container
            // during them is this list logger.
            ApplicationServices.Context.Container.RegisterInstance<ILog>(null, Log);
            PacConfigClient.Instance.Init(new Uri(Cloud.Settings.BaseUri, "settings"));
            PacCacheManager.Instance.Init(CacheRoot);
            ApplicationServices.Instance.RegisterApplication<PacApplication>(new Dictionary<string, object>());
        }

        public CloudFixture Cloud { get; }

        public ListLog Log { get; } = new ListLog();

        public string CacheRoot { get; } = Directory.CreateTempSubdirectory("pac-cache-").FullName;

        public void SignIn(bool signedIn)
        {
            // Setting a variable to null removes it from the process environment. That is how
            // signing out is modelled. The change is process-wide and outlives the test that makes
            // it.
            Environment.SetEnvironmentVariable(ManagedAdWebServices.TokenVariable, signedIn ? Cloud.Settings.Token : null);
            Environment.SetEnvironmentVariable(ManagedAdWebServices.UserIdVariable, signedIn ? Cloud.Settings.UserId : null);
        }

        /// <summary>
        /// Example: the model's cache folder is CacheRoot plus the guid in its default hyphenated
        /// form.
        /// </summary>
        public string ModelCache(Guid model) => Path.Combine(CacheRoot, model.ToString());

        /// <summary>
        /// The resource files cached for a model, as "episode/file".
        /// </summary>
        public string[] CachedFiles(Guid model) =>
            Directory.Exists(ModelCache(model))
                ? Directory.GetFiles(ModelCache(model), "*", SearchOption.AllDirectories)
                    .Where(f => Path.GetDirectoryName(f) != ModelCache(model))
                    .Select(f => Path.GetRelativePath(ModelCache(model), f).Replace('\\', '/')).OrderBy(f => f).ToArray()
                : new string[0];

        /// <summary>
        /// Both the cache path and the cache root of the metadata are the model's own cache folder.
        /// </summary>
        public CacheModelMetadata Metadata(Guid model, Autodesk.Extensions.Maybe<ControlledLinkInformation> link = default) =>
            new CacheModelMetadata(ModelCache(model), CloudFixture.Project, model.ToString(), PacUtils.DefaultRegion, ModelCache(model), link);

        public void Dispose()
        {
            Cloud.Dispose();
            // Recursive, because the root holds one folder per cached model. It runs after the
            // cloud fixture is disposed.
            Directory.Delete(CacheRoot, true);
        }
    }
}
