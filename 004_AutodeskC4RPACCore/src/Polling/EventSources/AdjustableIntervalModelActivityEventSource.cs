/*
 * Reports a model as Outdated once its adaptive interval has passed since the last time its
 * activity was flushed, and as EventsPresent before that. The interval comes from the statistics
 * aggregator, which needs no subscriptions, so the suspend and resume calls do nothing here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class AdjustableIntervalModelActivityEventSource : IModelActivityEventSource
    {
        private IPollingStatisticsAggregator _pollingStatisticsAggregator;
        
        private ConcurrentDictionary<Guid, DateTime> _activityUpdates;

        public AdjustableIntervalModelActivityEventSource(IPollingStatisticsAggregator pollingStatisticsAggregator)
        {
            _pollingStatisticsAggregator = pollingStatisticsAggregator;
            _activityUpdates = new ConcurrentDictionary<Guid, DateTime>();
        }

        public void AddModel(Guid modelGuid)
        {
            // new DateTime() is DateTime.MinValue, so a newly added model is Outdated on the first
            // status query. TryAdd leaves an already tracked model's time as it is.
            _activityUpdates.TryAdd(modelGuid, new DateTime());
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            // TryUpdate only writes if the value still equals the one just read, so a concurrent
            // change causes this update to be skipped rather than overwritten.
            if (_activityUpdates.TryGetValue(modelGuid, out var last)) _activityUpdates.TryUpdate(modelGuid, DateTime.Now, last);
        }

        public void RemoveModel(Guid modelGuid)
        {
            _activityUpdates.TryRemove(modelGuid, out _);
        }

        public List<ModelPollingStatus> GetModelStatuses()
        {
            var currentTime = DateTime.Now;

            // PollingStatus.Outdated status when currentTime >= (lastPollTime + polling_interval)   
            return _activityUpdates.Select(kv =>
            {
                // Any of these calls can trigger the aggregator's hourly recompute, with
                // currentTime as the reference time.
                int interval = _pollingStatisticsAggregator.GetModelPollingIntervalMins(kv.Key, currentTime);
                // Example: last flush at 10:00, interval 20, next poll due at 10:20; a query at
                // 10:20 or later reports Outdated.
                DateTime nextPollTime = kv.Value.AddMinutes(interval);

                return new ModelPollingStatus()
                {
                    ModelGuid = kv.Key, PollingStatus = currentTime >= nextPollTime
                        ? PollingStatus.Outdated
                        : PollingStatus.EventsPresent
                };
            }).ToList();
        }

        public void ResumeEventsListening()
        {
        }

        public void SuspendEventListening()
        {
        }
    }
}
