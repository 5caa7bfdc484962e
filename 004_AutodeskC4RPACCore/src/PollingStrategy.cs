using System;
using System.Collections.Concurrent;
using System.IO;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Keeps the models the client touches, opens or syncs in the cache: each execution fetches the
    /// new versions of the models that the active models provider says need polling, then flushes
    /// their activity. A closed model is dropped; a model whose own sync ended is flushed so that
    /// it is polled. Activity contexts: "project|model|region[|forge project|version urn]".
    /// </summary>
    internal class PollingStrategy : AbstractStrategy
    {
        private readonly IExecutionContext _context;
        private readonly IPollingFetcher _fetcher;
        private readonly IActiveModelsProvider _activeModelsProvider;
        private readonly ConcurrentDictionary<Guid, ActivityInfo> _models = new ConcurrentDictionary<Guid, ActivityInfo>();

        public PollingStrategy(IExecutionContext context, IPollingFetcher fetcher, IActiveModelsProvider activeModelsProvider)
        {
            _context = context;
            _fetcher = fetcher;
            _activeModelsProvider = activeModelsProvider;
        }

        public override void OnNext(ActivityInfo value)
        {
            if (value == null || !Guid.TryParse(value.ModelGuidAsString, out var model))
            {
                return;
            }
            switch (value.Activity)
            {
                case Activity.Touch:
                case Activity.OpenModel:
                    _models[model] = value;
                    _activeModelsProvider.AddModel(model);
                    break;
                case Activity.EndSync:
                    if (_models.ContainsKey(model))
                    {
                        _activeModelsProvider.FlushModelActivity(model);
                    }
                    break;
                case Activity.CloseModel:
                    if (_models.TryRemove(model, out _))
                    {
                        _activeModelsProvider.RemoveModel(model);
                    }
                    break;
            }
        }

        public override void Execute()
        {
            if (IsPaused)
            {
                return;
            }
            foreach (var model in _activeModelsProvider.GetActiveModels())
            {
                if (!_models.TryGetValue(model, out var activity))
                {
                    continue;
                }
                try
                {
                    var location = Path.Combine(PacCacheManager.Instance.RootCachePath, model.ToString());
                    Maybe<ControlledLinkInformation> link = activity.Field(4) == null
                        ? null
                        : new ControlledLinkInformation { ForgeProjectId = activity.Field(3), VersionUrn = activity.Field(4) };
                    var metadata = new CacheModelMetadata(location, activity.Field(0), model.ToString(), activity.Field(2) ?? PacUtils.DefaultRegion, location, link);
                    _fetcher.FetchStreams(metadata);
                    _activeModelsProvider.FlushModelActivity(model);
                }
                catch (Exception e)
                {
                    _context.GetLogger().Error($"Polling model {model} failed.", e);
                }
            }
        }

        public override void Pause()
        {
            base.Pause();
            _activeModelsProvider.SuspendEventListening();
        }

        public override void Resume()
        {
            base.Resume();
            _activeModelsProvider.ResumeEventsListening();
        }
    }
}
