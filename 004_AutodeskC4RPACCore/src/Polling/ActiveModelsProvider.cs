using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.Dorvanex;
using Microsoft.Practices.Unity;

namespace Autodesk.C4R.PAC.Core.Polling
{
    /// <summary>
    /// The models to poll, as the event source named by the appSettings value
    /// "ModelActivityEventSource" ("default", "pubnub" or "statistic"; default "default") reports
    /// them: every model but those it sees actively synchronized (events present).
    /// </summary>
    public class ActiveModelsProvider : IActiveModelsProvider
    {
        public const string EventSourceSetting = "ModelActivityEventSource";

        private readonly IModelActivityEventSource _eventSource;

        public ActiveModelsProvider(IExecutionContext context)
        {
            _eventSource = context.Container.Resolve<IModelActivityEventSource>(ConfigurationManager.AppSettings[EventSourceSetting] ?? "default");
        }

        public void AddModel(Guid modelGuid) => _eventSource.AddModel(modelGuid);

        public void RemoveModel(Guid modelGuid) => _eventSource.RemoveModel(modelGuid);

        public List<Guid> GetActiveModels() =>
            _eventSource.GetModelStatuses().Where(s => s.PollingStatus != PollingStatus.EventsPresent).Select(s => s.ModelGuid).ToList();

        public void FlushModelActivity(Guid modelGuid) => _eventSource.FlushModelActivity(modelGuid);

        public void SuspendEventListening() => _eventSource.SuspendEventListening();

        public void ResumeEventsListening() => _eventSource.ResumeEventsListening();
    }
}
