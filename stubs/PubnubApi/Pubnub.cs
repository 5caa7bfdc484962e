// Stand-in for the PubNub client library (PubnubApi), which is not served: the members the parts
// call. It talks over HTTP to the relay of stubs/CloudService at the configured origin (an origin
// with a scheme is used as it is): a long-polling subscribe that delivers messages and presence
// events of the subscribed channels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PubnubApi
{
    public enum PNReconnectionPolicy
    {
        NONE,
        LINEAR,
        EXPONENTIAL
    }

    public enum PNLogVerbosity
    {
        NONE,
        BODY
    }

    public enum PNHeartbeatNotificationOption
    {
        None,
        Failures,
        All
    }

    /// <summary>
    /// Receives the client's log lines when the configuration names one.
    /// </summary>
    public interface IPubnubLog
    {
        void WriteToLog(string logText);
    }

    public enum PNOperationType
    {
        PNSubscribeOperation,
        PNUnsubscribeOperation
    }

    public enum PNStatusCategory
    {
        PNUnknownCategory,
        PNConnectedCategory,
        PNReconnectedCategory,
        PNDisconnectedCategory,
        PNUnexpectedDisconnectCategory,
        PNTimeoutCategory,
        PNNetworkIssuesCategory,
        PNTLSConnectionFailedCategory
    }

    public class PNConfiguration
    {
        /// <summary>
        /// Never sent to the relay in this stub, so any value works here; PubnubApi needs a
        /// subscribe key to subscribe.
        /// </summary>
        public string SubscribeKey { get; set; }
        /// <summary>
        /// Never read in this stub, so messages cross the relay unencrypted, unlike PubnubApi,
        /// which encrypts and decrypts message payloads with the cipher key.
        /// </summary>
        public string CipherKey { get; set; }
        public bool Secure { get; set; }
        /// <summary>
        /// Ignored here: Poll retries a failed subscribe every second whatever the policy, whereas
        /// PubnubApi with NONE makes no reconnection attempts.
        /// </summary>
        public PNReconnectionPolicy ReconnectionPolicy { get; set; }
        public string Uuid { get; set; }
        /// <summary>
        /// Stored but never sent, together with the heartbeat interval, so this stub sends no
        /// heartbeats and no timeout presence events arise, unlike PubnubApi.
        /// </summary>
        public int PresenceTimeout { get; set; }
        public int PresenceHeartbeatInterval { get; private set; }
        /// <summary>
        /// The relay; the environment variable PUBNUB_ORIGIN, else the cloud stand-in on loopback.
        /// </summary>
        public string Origin { get; set; } = Environment.GetEnvironmentVariable("PUBNUB_ORIGIN") ?? "http://127.0.0.1:8780/pubnub/";
        public IPubnubLog PubnubLog { get; set; }
        public PNLogVerbosity LogVerbosity { get; set; }
        public PNHeartbeatNotificationOption HeartbeatNotificationOption { get; set; }

        public PNConfiguration SetPresenceTimeoutWithCustomInterval(int timeout, int interval)
        {
            PresenceTimeout = timeout;
            PresenceHeartbeatInterval = interval;
            return this;
        }
    }

    public class PNErrorData
    {
        public string Information { get; set; }
    }

    public class PNStatus
    {
        public PNOperationType Operation { get; set; }
        public PNStatusCategory Category { get; set; }
        public int StatusCode { get; set; }
        public string Uuid { get; set; }
        public bool Error { get; set; }
        public PNErrorData ErrorData { get; set; }
    }

    public class PNMessageResult<T>
    {
        public string Channel { get; set; }
        public T Message { get; set; }
        public string Publisher { get; set; }
    }

    public class PNPresenceEventResult
    {
        public string Event { get; set; }
        public string Channel { get; set; }
        public string Uuid { get; set; }
        public Dictionary<string, object> State { get; set; }
    }

    public abstract class SubscribeCallback
    {
        public abstract void Message<T>(Pubnub pubnub, PNMessageResult<T> message);
        public abstract void Presence(Pubnub pubnub, PNPresenceEventResult presence);
        public abstract void Status(Pubnub pubnub, PNStatus status);
    }

    public class SubscribeCallbackExt : SubscribeCallback
    {
        private readonly Action<Pubnub, PNMessageResult<object>> message;
        private readonly Action<Pubnub, PNPresenceEventResult> presence;
        private readonly Action<Pubnub, PNStatus> status;

        public SubscribeCallbackExt(Action<Pubnub, PNMessageResult<object>> messageCallback,
            Action<Pubnub, PNPresenceEventResult> presenceCallback, Action<Pubnub, PNStatus> statusCallback)
        {
            message = messageCallback;
            presence = presenceCallback;
            status = statusCallback;
        }

        public override void Message<T>(Pubnub pubnub, PNMessageResult<T> result) =>
            message?.Invoke(pubnub, new PNMessageResult<object> { Channel = result.Channel, Message = result.Message, Publisher = result.Publisher });

        public override void Presence(Pubnub pubnub, PNPresenceEventResult result) => presence?.Invoke(pubnub, result);

        public override void Status(Pubnub pubnub, PNStatus result) => status?.Invoke(pubnub, result);
    }

    public class SubscribeOperation<T>
    {
        private readonly Pubnub pubnub;
        private string[] channels = new string[0];
        private bool presence;

        internal SubscribeOperation(Pubnub pubnub)
        {
            this.pubnub = pubnub;
        }

        public SubscribeOperation<T> Channels(string[] channelNames)
        {
            channels = channelNames;
            return this;
        }

        public SubscribeOperation<T> WithPresence()
        {
            presence = true;
            return this;
        }

        public void Execute() => pubnub.AddChannels(channels, presence);
    }

    public class UnsubscribeOperation<T>
    {
        private readonly Pubnub pubnub;
        private string[] channels = new string[0];

        internal UnsubscribeOperation(Pubnub pubnub)
        {
            this.pubnub = pubnub;
        }

        public UnsubscribeOperation<T> Channels(string[] channelNames)
        {
            channels = channelNames;
            return this;
        }

        public void Execute() => pubnub.RemoveChannels(channels);
    }

    public class Pubnub
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly List<SubscribeCallback> listeners = new List<SubscribeCallback>();
        // Subscribed channels, each with whether its presence events are wanted.
        private readonly Dictionary<string, bool> channels = new Dictionary<string, bool>();
        private CancellationTokenSource polling;

        public Pubnub(PNConfiguration config)
        {
            PNConfig = config;
        }

        public PNConfiguration PNConfig { get; }

        internal Uri Origin => new Uri((PNConfig.Origin.Contains("://") ? PNConfig.Origin : (PNConfig.Secure ? "https://" : "http://") + PNConfig.Origin).TrimEnd('/') + "/");

        public void AddListener(SubscribeCallback listener)
        {
            lock (listeners) listeners.Add(listener);
        }

        public SubscribeOperation<T> Subscribe<T>() => new SubscribeOperation<T>(this);

        public UnsubscribeOperation<T> Unsubscribe<T>() => new UnsubscribeOperation<T>(this);

        public void UnsubscribeAll<T>() => RemoveChannels(channels.Keys.ToArray());

        internal void AddChannels(string[] names, bool presence)
        {
            lock (channels)
            {
                foreach (var name in names)
                {
                    channels[name] = presence;
                }
                if (polling == null)
                {
                    polling = new CancellationTokenSource();
                    var token = polling.Token;
                    Task.Run(() => Poll(token));
                }
            }
        }

        internal void RemoveChannels(string[] names)
        {
            lock (channels)
            {
                foreach (var name in names)
                {
                    channels.Remove(name);
                }
                if (channels.Count == 0 && polling != null)
                {
                    polling.Cancel();
                    polling = null;
                }
            }
            Notify(l => l.Status(this, new PNStatus { Operation = PNOperationType.PNUnsubscribeOperation, Category = PNStatusCategory.PNDisconnectedCategory, Uuid = PNConfig.Uuid }));
        }

        private void Notify(Action<SubscribeCallback> call)
        {
            SubscribeCallback[] current;
            lock (listeners) current = listeners.ToArray();
            foreach (var listener in current)
            {
                call(listener);
            }
        }

        private async Task Poll(CancellationToken token)
        {
            long cursor = -1;
            var connected = false;
            while (!token.IsCancellationRequested)
            {
                Dictionary<string, bool> current;
                lock (channels) current = new Dictionary<string, bool>(channels);
                try
                {
                    PNConfig.PubnubLog?.WriteToLog($"Subscribe {string.Join(",", current.Keys)} since {cursor}");
                    var query = $"subscribe?uuid={Uri.EscapeDataString(PNConfig.Uuid ?? "")}&channels={Uri.EscapeDataString(string.Join(",", current.Keys))}&since={cursor}";
                    var answer = JObject.Parse(await Http.GetStringAsync(new Uri(Origin, query)).ConfigureAwait(false));
                    if (!connected)
                    {
                        connected = true;
                        Notify(l => l.Status(this, new PNStatus { Operation = PNOperationType.PNSubscribeOperation, Category = PNStatusCategory.PNConnectedCategory, StatusCode = 200, Uuid = PNConfig.Uuid }));
                    }
                    cursor = (long)answer["cursor"];
                    foreach (var e in answer["events"])
                    {
                        var channel = (string)e["channel"];
                        if (!current.TryGetValue(channel, out var presence) || token.IsCancellationRequested)
                        {
                            continue;
                        }
                        if ((string)e["kind"] == "presence" && presence)
                        {
                            var result = new PNPresenceEventResult { Event = (string)e["event"], Channel = channel, Uuid = (string)e["uuid"], State = e["state"]?.ToObject<Dictionary<string, object>>() };
                            Notify(l => l.Presence(this, result));
                        }
                        else if ((string)e["kind"] == "message")
                        {
                            var result = new PNMessageResult<object> { Channel = channel, Message = e["message"]?.ToString(Newtonsoft.Json.Formatting.None), Publisher = (string)e["uuid"] };
                            Notify(l => l.Message(this, result));
                        }
                    }
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    connected = false;
                    Notify(l => l.Status(this, new PNStatus { Operation = PNOperationType.PNSubscribeOperation, Category = PNStatusCategory.PNNetworkIssuesCategory, Error = true, ErrorData = new PNErrorData { Information = ex.Message }, Uuid = PNConfig.Uuid }));
                    await Task.Delay(1000).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
