/*
 * Records per-model SWC counts at given times and returns a model's polling interval in minutes.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
  public interface IPollingStatisticsAggregator
  {
    void UpdateModelSwcStatistics(Guid modelGuid, int swcCount, DateTime time);

    int GetModelPollingIntervalMins(Guid modelGuid, DateTime time);
  }
}
