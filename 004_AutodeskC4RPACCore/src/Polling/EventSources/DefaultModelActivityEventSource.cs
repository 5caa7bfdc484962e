using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    /// <summary>
    /// An event source that listens to nothing: every model it tracks is reported not subscribed,
    /// so every model is polled at each poll.
    /// </summary>
    public class DefaultModelActivityEventSource : IModelActivityEventSource
    {
        private readonly ConcurrentDictionary<Guid, PollingStatus> _models = new ConcurrentDictionary<Guid, PollingStatus>();

        public void AddModel(Guid modelGuid) => _models.TryAdd(modelGuid, PollingStatus.NotSubscribed);

        public void RemoveModel(Guid modelGuid) => _models.TryRemove(modelGuid, out _);

        public List<ModelPollingStatus> GetModelStatuses() =>
            _models.Select(m => new ModelPollingStatus { ModelGuid = m.Key, PollingStatus = m.Value }).ToList();

        public void FlushModelActivity(Guid modelGuid)
        {
        }

        public void ResumeEventsListening()
        {
        }

        public void SuspendEventListening()
        {
        }
    }
}
