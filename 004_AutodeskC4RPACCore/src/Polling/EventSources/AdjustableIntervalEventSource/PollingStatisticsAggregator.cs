/*
 * Tracks how many SWC updates each model gets in 24 hourly buckets and turns an estimated per-hour
 * rate into a polling interval in minutes. UpdateModelSwcStatistics adds counts to the bucket for
 * the hour of the last recompute, or seeds the previous hour's bucket when it first sees a model.
 * GetModelPollingIntervalMins runs the recompute when at least an hour has passed since the last
 * one, so the recompute is driven by status queries rather than by a timer. The recompute rebuilds
 * every model's rate from its last two hourly buckets, and ConvertFrequencyPerHourToInterval maps
 * that rate to minutes.
 */
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
    public class PollingStatisticsAggregator : IPollingStatisticsAggregator
    {
        private ILog _logger;

        /// <summary>
        /// Time of the last recompute; its Hour also chooses the bucket that later counts are added
        /// to, so counts land in the recompute hour rather than in dateTimeNow's hour.
        /// </summary>
        private DateTime _lastTimeUpdatedModels;

        /// <summary>
        /// Estimated updates per hour for each model, written by the recompute and raised by
        /// UpdateModelSwcStatistics.
        /// </summary>
        private Dictionary<Guid, int> _modelGuidSwcFrequencyMap;
        /// <summary>
        /// One array of 24 counts per model, indexed by hour of day from 0 to 23.
        /// </summary>
        private Dictionary<Guid, int[]> _modelGuidHourSwcMap;


        public PollingStatisticsAggregator(IExecutionContext context)
        {
            _lastTimeUpdatedModels = DateTime.Now;
            _logger = context.GetLogger();
            _modelGuidHourSwcMap = new Dictionary<Guid, int[]>();
            _modelGuidSwcFrequencyMap = new Dictionary<Guid, int>();
        }

        public void UpdateModelSwcStatistics(Guid modelGuid, int swcCount, DateTime dateTimeNow)
        {
            if (!_modelGuidHourSwcMap.ContainsKey(modelGuid))
            {
                // AddHours before reading Hour wraps across midnight: at 00:30 the past hour is
                // 23.
                int pastHour = dateTimeNow.AddHours(-1).Hour;
                _modelGuidHourSwcMap.Add(modelGuid, new int[24]);

                // The first count is capped at 10: a new model reporting 25 updates starts with 10
                // in the previous hour's bucket.
                _modelGuidHourSwcMap[modelGuid][pastHour] = (swcCount > 10 ? 10 : swcCount);
                _logger.Debug($"UpdateModelSwcStatistics {dateTimeNow} - Adding model {modelGuid} to map with {swcCount} updates from {dateTimeNow.AddHours(-1)} to now");
            }
            else
            {
                // A model added for the first time does not enter this branch, so its initial
                // count is never added twice.
                _modelGuidHourSwcMap[modelGuid][_lastTimeUpdatedModels.Hour] += swcCount;
                _logger.Debug($"UpdateModelSwcStatistics {dateTimeNow} - Model {modelGuid} added {swcCount} updates to hour {_lastTimeUpdatedModels.Hour}");


                // The rate is only raised here, never lowered, and only for models the recompute
                // has already given a rate. Example: rate 4, bucket climbs to 6, rate becomes 6,
                // interval drops from 20 to 10 minutes.
                if (_modelGuidSwcFrequencyMap.TryGetValue(modelGuid, out int frequency))
                {
                    int swcCountHour = _modelGuidHourSwcMap[modelGuid][_lastTimeUpdatedModels.Hour];
                    if (swcCountHour > frequency)
                    {
                        _modelGuidSwcFrequencyMap[modelGuid] = swcCountHour;
                        _logger.Debug($"UpdateModelSwcStatistics - For Model {modelGuid} frequency value set to {swcCountHour}");
                    }
                }
            }
        }

        public int GetModelPollingIntervalMins(Guid modelGuid, DateTime dateTimeNow)
        {
            // The recompute runs during the first query made one hour or more after the last
            // recompute.
            if (dateTimeNow.Subtract(_lastTimeUpdatedModels).TotalHours >= 1)
            {
                SetModelPollingFrequencyForCurrentAndNextHours(dateTimeNow);

                // Reset after the recompute so that every other model queried in the same hour
                // reuses the new rates.
                _lastTimeUpdatedModels = dateTimeNow;
            }

            // A model with no computed rate yet gets the default of 3 per hour, which maps to 20
            // minutes.
            if (_modelGuidSwcFrequencyMap.TryGetValue(modelGuid, out int count))
            {
                return ConvertFrequencyPerHourToInterval(count);
            }
            else return ConvertFrequencyPerHourToInterval(3);
        }

        internal void SetModelPollingFrequencyForCurrentAndNextHours(DateTime dateTimeNow)
        {
            int pastHour = dateTimeNow.AddHours(-1).Hour;
            int pastHourPrev = dateTimeNow.AddHours(-2).Hour;
            int nextHour = dateTimeNow.AddHours(1).Hour;

            int swcCountHourAvg = 0;

            foreach (var kv in _modelGuidHourSwcMap)
            {
                // The next hour's bucket still holds counts from 24 hours earlier, so it is
                // cleared before it starts to fill again.
                _modelGuidHourSwcMap[kv.Key][nextHour] = 0;

                // Averages the last two hours when the earlier one is non-zero, for example 6 and
                // 4 give 5 (10 minutes). Otherwise the past hour is scaled by 1.5: 3 gives
                // Math.Round(4.5), which rounds to even, so 4 (20 minutes).
                swcCountHourAvg = kv.Value[pastHourPrev] != 0
                    ? (kv.Value[pastHour] + kv.Value[pastHourPrev]) / 2
                    : (int)Math.Round(kv.Value[pastHour] * 1.5);

                _modelGuidSwcFrequencyMap[kv.Key] = swcCountHourAvg;
                _logger.Debug($"SetModelPollingFrequency - For model {kv.Key} at {dateTimeNow} was set up frequency value = {swcCountHourAvg}");
            }
        }

        /// <summary>
        /// Higher hourly rates give shorter intervals: 0–1 give 60 minutes, 2–4 give 20, 5–9 give
        /// 10, 10–19 give 5, and 20 or more give 2.
        /// </summary>
        internal int ConvertFrequencyPerHourToInterval(int frequencyPerHour)
        {
            switch (frequencyPerHour)
            {
                case 0:
                case 1:
                    return (int)ModelPollingInterval.Every60mins;
                case int x when (x >= 2 && x <= 4):
                    return (int)ModelPollingInterval.Every20mins;
                case int x when (x >= 5 && x <= 9):
                    return (int)ModelPollingInterval.Every10mins;
                case int x when (x >= 10 && x <= 19):
                    return (int)ModelPollingInterval.Every5mins;
                case int x when (x >= 20):
                    return (int)ModelPollingInterval.Every2mins;
                // Only a negative rate reaches this case.
                default:
                    return (int)ModelPollingInterval.Every5mins;
            }
        }

        // Needed for UTs
        internal void SetLastTimeUpdatedModels(DateTime dateTime)
        {
            _lastTimeUpdatedModels = dateTime;
        }
    }
}
