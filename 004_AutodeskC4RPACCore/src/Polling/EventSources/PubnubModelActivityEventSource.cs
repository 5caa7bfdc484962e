/*
 * Keeps a PollingStatus for each model based on PubNub notices. A model is NotSubscribed until it
 * is subscribed, EventsAbsent after a subscribe or a flush, and EventsPresent when an
 * SWC-completed notice arrives. A timer keeps trying to initialize the notification client, first
 * after 5 seconds and then every 60 seconds, until the user is signed in and initialization
 * succeeds. It then subscribes every model added so far. After that, added models subscribe at
 * once, with one delayed retry if that fails. Suspending resets every model to NotSubscribed so
 * that resuming subscribes all of them again.
 */
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.Extensions.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
    public class PubnubModelActivityEventSource : IModelActivityEventSource
    {
        private const int TimerInitFirstDelaySec = 5;
        private const int TimerInitNextDelaySec = 60;

        /// <summary>
        /// Delay in minutes before the single retry of a failed subscribe.
        /// </summary>
        private const int SubscribeRetryIntervalMin = 20;

        private IPubnubNotificationClient _pubnubNotificationClient;

        private ILog _logger;

        /// <summary>
        /// Serializes SubscribeModel across the caller thread, the initialization timer and the
        /// retry timers.
        /// </summary>
        private readonly object _lock = new object();

        private ConcurrentDictionary<Guid, PollingStatus> _modelsMap;

        /// <summary>
        /// Written on the timer thread and read by AddModel and ResumeEventsListening.
        /// </summary>
        private volatile bool _isInitializedPubnub = false;

        private Timer _initializationTimer;

        public PubnubModelActivityEventSource(IExecutionContext context, IPubnubNotificationClient notificationClient)
        {
            _logger = context.GetLogger();

            _pubnubNotificationClient = notificationClient;

            _modelsMap = new ConcurrentDictionary<Guid, PollingStatus>();

            _initializationTimer = new Timer();
            _initializationTimer.Interval = TimerInitFirstDelaySec * 1000; // 5 sec
            _initializationTimer.Elapsed += OnInitializationTimerElapsed;
            _initializationTimer.Start();
        }

        internal void OnInitializationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Changed on the first tick, so every later attempt is 60 seconds after the previous
            // one.
            _initializationTimer.Interval = (TimerInitNextDelaySec * 1000); // 60 sec

            if (!PacAuth.Instance.IsValidLogin())
            {
                _logger.Warn("Pubnub has not been initialized on timer. The user is not signed in");
                return;
            }

            // OnPubNubSwcCompleted becomes the callback the client calls for each SWC-completed
            // notice.
            if(_pubnubNotificationClient.Initialize(OnPubNubSwcCompleted))
            {
                // Stopped before subscribing, so a slow subscribe loop cannot overlap with another
                // initialization attempt.
                _initializationTimer.Stop();

                _isInitializedPubnub = true;

                _logger.Info($"Pubnub has been initialized on timer. Start subscribing { _modelsMap.Count } models");
                foreach (var modelGuid in _modelsMap.Keys)
                {
                    SubscribeModel(modelGuid);
                }
            }
            else
            {
                _logger.Warn($"Pubnub has not been initialized on timer");
            }
        }

        public void AddModel(Guid modelGuid)
        {
            _logger.Debug($"Adding model to Pubnub { modelGuid }");
            // A duplicate add does nothing. A model added before initialization stays
            // NotSubscribed until the timer subscribes it.
            if (_modelsMap.TryAdd(modelGuid, PollingStatus.NotSubscribed))
            {
                if (_isInitializedPubnub)
                {
                    SubscribeModelWithRetry(modelGuid);
                }
                else
                {
                    _logger.Warn($"Pubnub is not initialized. Unable to add model { modelGuid }");
                }
            }
            else
            {
                _logger.Debug($"Skipping adding already tracked model { modelGuid } to Pubnub strategy");
            }
        }
       
        public void RemoveModel(Guid modelGuid)
        {
            try
            {
                if (_modelsMap.TryRemove(modelGuid, out _))
                {
                    // The channel is only unsubscribed when the model was still tracked.
                    _pubnubNotificationClient.Unsubscribe(modelGuid);
                    _logger.Info($"Pubnub removed model from list { modelGuid }");
                }
                else
                {
                    _logger.Warn($"Pubnub was unable to remove model from list { modelGuid }");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Pubnub unable to remove model { modelGuid } : { e.Message }");
            }
        }

        public void FlushModelActivity(Guid modelGuid)
        {
            // The model must be tracked; the indexer throws KeyNotFoundException otherwise.
            // Flushing a NotSubscribed model leaves its status unchanged.
            if (_modelsMap[modelGuid] != PollingStatus.NotSubscribed)
            {
                // model is already subscribed, reset it to EventsAbsent
                _modelsMap[modelGuid] = PollingStatus.EventsAbsent;
            }
        }

        public List<ModelPollingStatus> GetModelStatuses()
        {
            // Returns a snapshot; later status changes do not affect the returned list.
            return _modelsMap.Select(item => new ModelPollingStatus()
            {
                ModelGuid = item.Key,
                PollingStatus = item.Value
            }).ToList();
        }

        /// <summary>
        /// Only a tracked model is updated, so a notice that arrives after removal does not add the
        /// model back.
        /// </summary>
        internal void OnPubNubSwcCompleted(Guid modelGuid)
        {
            if (_modelsMap.TryGetValue(modelGuid, out var status)) _modelsMap.TryUpdate(modelGuid, PollingStatus.EventsPresent, status);
            _logger.Info($"Received Swc Completed event for model {modelGuid}.");
        }

        public void ResumeEventsListening()
        {
            _logger.Debug("Pubnub starting events listening");

            if (_isInitializedPubnub)
            {
                // SubscribeModel skips models that are not NotSubscribed. After a suspend all of
                // them are NotSubscribed, so all are subscribed again.
                foreach (var modelGuid in _modelsMap.Keys)
                {
                    SubscribeModel(modelGuid);
                }

                _logger.Info("Pubnub started events listening");
            }
            else
            {
                _logger.Warn("Pubnub is not initialized, unable to start events listening");
            }
        }

        public void SuspendEventListening()
        {
            try
            {
                _pubnubNotificationClient.UnsubscribeAllModels();
                // Runs only if UnsubscribeAllModels did not throw. Otherwise the statuses stay as
                // they were.
                _modelsMap.Keys.ForEach(k => _modelsMap[k] = PollingStatus.NotSubscribed);

                _logger.Info("Pubnub suspended events listening.");
            }
            catch (Exception e)
            {
                _logger.Error("Pubnub unable to suspend events listening: " + e.Message);
            }
        }

        private bool SubscribeModel(Guid modelGuid)
        {
            try
            {
                // Makes the status check and the status update atomic, so the timers and callers
                // cannot subscribe the same model twice.
                lock (_lock)
                {
                    // If the model was removed meanwhile, the indexer throws. The catch below logs
                    // it, and the method returns false.
                    if (_modelsMap[modelGuid] == PollingStatus.NotSubscribed)
                    {
                        if (_pubnubNotificationClient.Subscribe(modelGuid))
                        {
                            _modelsMap[modelGuid] = PollingStatus.EventsAbsent;
                            _logger.Info($"Pubnub subscribed to { modelGuid } model");

                            return true;
                        }
                        else
                        {
                            _logger.Info($"Pubnub was unable to subscribe on model { modelGuid }");
                        }
                    }
                    else
                    {
                        _logger.Warn($"Pubnub already subscribed to { modelGuid } model");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Pubnub error at subscribing to { modelGuid } model: { e.Message }");
            }

            return false;
        }

        private void SubscribeModelWithRetry(Guid modelGuid)
        {
            // 20 × 60 × 1000 = 1,200,000 ms.
            var retryInterval = SubscribeRetryIntervalMin * 60 * 1000;

            // AutoReset false makes the timer fire only once, so a failed subscribe gets exactly
            // one more attempt.
            Timer subscribeTimer = new Timer()
            {
                AutoReset = false,
                Interval = retryInterval
            };

            subscribeTimer.Elapsed += (sender, e) =>
            {
                _logger.Debug($"One more attempt to subscripe { modelGuid } to Pubnub");
                SubscribeModel(modelGuid);
            };

            // The timer is started only when the immediate attempt fails.
            if (!SubscribeModel(modelGuid))
            {
                subscribeTimer.Start();
            }
        }
    }
}
