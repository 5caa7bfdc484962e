/*
 * Connects to PubNub using configuration fetched from the channel service, subscribes one channel
 * per model, and calls back with the model GUID when a presence state-change reports swc as false.
 * Initialize must succeed before Subscribe is called, because it sets the channel client and the
 * PubNub proxy that Subscribe uses. The channel-to-model map is shared between the subscribe
 * calls, the unsubscribe calls and the presence handler running on PubNub's callbacks.
 */
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Channel.Model;
using Autodesk.C4R.PAC.Core.Application;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Polly;
using PubnubApi;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    public class PubnubNotificationClient : IPubnubNotificationClient
    {
        private IChannelClient _channelClient;

        private IPubnubProxy _pubnubProxy;

        // guid provides uniqueness between sessions
        // at logging it also we help to 
        // distinguish pac calls from other a360 calls
        private string _uuid = $"{Guid.NewGuid()}|PAC";

        private IExecutionContext _context;

        private ILog _logger;

        /// <summary>
        /// Set only at the end of a successful Initialize. It short-circuits later Initialize calls
        /// and gates both unsubscribe methods.
        /// </summary>
        private bool _isPubnubNotificationClientInitialized = false;

        /// <summary>
        /// Request metadata key that carries _uuid on each channel service call.
        /// </summary>
        private const string _uuidHeaderName = "x-ads-ctx-pubnub-uuid";

        /// <summary>
        /// Keyed by channel ID so that presence events can be resolved to a model. Unsubscribe has
        /// to scan the values to find the channel for a model.
        /// </summary>
        private ConcurrentDictionary<string, Guid> _channelIdModelIdMap = new ConcurrentDictionary<string, Guid>();

        /// <summary>
        /// Supplied by Initialize and called from OnPubNubPresence with the model GUID.
        /// </summary>
        private Action<Guid> _downloadCallback;

        public PubnubNotificationClient(IExecutionContext context)
        {
            _context = context;
            _logger = _context.GetLogger();
        }

        public bool Initialize(Action<Guid> swcCallback)
        {
            // A repeat call returns true without fetching configuration again or creating a second
            // proxy.
            if (_isPubnubNotificationClientInitialized) return true;

            try
            {
                _downloadCallback = swcCallback;

                _channelClient = _context.GetChannelClient();

                var request = new GetChannelConfigurationRequest();

                request.Metadata.Data[_uuidHeaderName] = _uuid;

                // The async call is blocked on synchronously, so Initialize occupies the calling
                // thread until the service replies.
                var response = _channelClient.GetChannelConfigurationAsync(request, CancellationToken.None)
                                            .ConfigureAwait(false)
                                            .GetAwaiter()
                                            .GetResult();

                // Returning false leaves the flag unset, so the caller can call Initialize again
                // later.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logger.Error($"Pubnub can not be is initialized. Error at receiving channel configuration. Status code: {response.StatusCode}");
                    return false;
                }

                // Reads the origin from the singleton config client.
                var pubnubOrigin = PacConfigClient.Instance.GetPubnubOrigin();

                PNConfiguration pubnubConfig = new PNConfiguration()
                {
                    SubscribeKey = response.SubscribeKey,
                    CipherKey = response.CipherKey,
                    Secure = true,
                    ReconnectionPolicy = PNReconnectionPolicy.EXPONENTIAL,
                    Uuid = _uuid,
                    // this value comes back from the server
                    PresenceTimeout = response.PresenceTimeout,
                    Origin = pubnubOrigin,
                };

                // this will change how often the server return "interval" events
                pubnubConfig.SetPresenceTimeoutWithCustomInterval(response.PresenceTimeout, response.HeartbeatInterval);

                // A new proxy is created for each successful pass, so it exists only after the
                // configuration response has been checked.
                _pubnubProxy = _context.CreatePubnubProxyClient(pubnubConfig);

                // Listeners are attached before any Subscribe call, so presence events from the
                // first channel are handled.
                _pubnubProxy.AddListeners(new SubscribeCallbackExt(OnPubNubMessage<object>, OnPubNubPresence, OnPubNubStatus));

                _logger.Info($"Pubnub is initialized");

                _isPubnubNotificationClientInitialized = true;
            }
            catch (Exception e)
            {
                // Any exception leaves the flag false, and the method returns false below.
                _logger.Error($"Pubnub can not be is initialized: {e.Message}");
            }
            return _isPubnubNotificationClientInitialized;
        }

        public bool Subscribe(Guid modelGuid)
        {
            // SkipChannelCreation asks only for an existing channel for the model.
            var getChannelRequest = new GetChannelRequest()
            {
                ModelId = modelGuid,
                SkipChannelCreation = true
            };

            getChannelRequest.Metadata.Data[_uuidHeaderName] = _uuid;

            // retry up to 3 times on failures other than 404
            GetChannelResponse response = Policy
                .HandleResult<GetChannelResponse>(x => !x.IsSuccessStatusCode && x.StatusCode != HttpStatusCode.NotFound )
                .WaitAndRetry(3, i => TimeSpan.FromSeconds(1),
                (result, timeSpan, retryCount, context) =>
                {
                    // Runs before each one-second wait, at most three times. After the third retry
                    // the last response is returned as it is, even if it failed.
                    _logger.Info($"Request failed with {result.Result.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}. Model {modelGuid}");
                })
                .Execute(() => _channelClient.GetChannelAsync(getChannelRequest)
                                             .ConfigureAwait(false)
                                             .GetAwaiter()
                                             .GetResult());

            // A 404, a response that still fails after the retries, or any response without a
            // channel ID ends here and returns false.
            if (!string.IsNullOrWhiteSpace(response.ChannelId))
            {
                _pubnubProxy.Subscribe(response.ChannelId);
                // TryAdd ignores a channel ID that is already mapped, but the subscribe above has
                // still been sent.
                _channelIdModelIdMap.TryAdd(response.ChannelId, modelGuid);
                return true;
            }
            else
            {
                _logger.Warn($"Received empty Pubnub channel for model {modelGuid}");
                return false;
            }
        }

        public void UnsubscribeAllModels()
        {
            // Does nothing before initialization or when no channel is mapped.
            if (_isPubnubNotificationClientInitialized && _channelIdModelIdMap.Any())
            {
                _pubnubProxy.UnsubscribeAll();
                _channelIdModelIdMap.Clear();
            }
        }

        public void Unsubscribe(Guid modelGuid)
        {
            if (_isPubnubNotificationClientInitialized)
            {
                // With no match, FirstOrDefault gives a default pair whose Key is null, and the
                // whitespace check below skips it.
                var channelPair = _channelIdModelIdMap.FirstOrDefault(x => x.Value == modelGuid);

                var channelId = channelPair.Key;

                if (!string.IsNullOrWhiteSpace(channelId))
                {
                    _pubnubProxy.Unsubscribe(channelId);
                    _channelIdModelIdMap.TryRemove(channelId, out _);
                }
            }
        }

        private void OnPubNubMessage<T>(Pubnub pubnub, PNMessageResult<T> message)
        {
            //Nothing to do here, we are only interested in presence events.
        }

        private void OnPubNubPresence(Pubnub pubnub, PNPresenceEventResult presence)
        {
            if (presence.Event == "state-change")
            {
                // Needs all three: an "swc" state entry, a value that converts to false, and a
                // channel that is still mapped. Events from unmapped channels are dropped.
                if (presence.State.TryGetValue("swc", out object swc)
                    && !Convert.ToBoolean(swc)
                    && _channelIdModelIdMap.TryGetValue(presence.Channel, out Guid modelGuid))
                {
                    _downloadCallback(modelGuid);
                }
            }
        }

        private void OnPubNubStatus(Pubnub pubnub, PNStatus status)
        {
            // Only subscribe and unsubscribe statuses are logged; connection-problem categories
            // are logged as errors and a connect as info.
            switch (status.Operation)
            {
                case PNOperationType.PNSubscribeOperation:
                case PNOperationType.PNUnsubscribeOperation:
                    switch (status.Category)
                    {
                        case PNStatusCategory.PNTimeoutCategory:
                        case PNStatusCategory.PNNetworkIssuesCategory:
                        case PNStatusCategory.PNReconnectedCategory:
                        case PNStatusCategory.PNDisconnectedCategory:
                        case PNStatusCategory.PNUnexpectedDisconnectCategory:
                        case PNStatusCategory.PNTLSConnectionFailedCategory:
                            _logger.Error($"Pubnub status is {status.Category}");
                            break;

                        case PNStatusCategory.PNConnectedCategory:
                            _logger.Info($"Pubnub status is {status.Category}");
                            break;

                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
