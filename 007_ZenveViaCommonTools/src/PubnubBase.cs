namespace ZenveVia.Common.Tools
{
    using System;
    using Newtonsoft.Json;
    using PubnubApi;
    using ZenveVia.Common.Tools.Logging;
    using Serilog;

    /// <summary>
    /// Subscribes to one PubNub channel; subclasses handle messages by overriding
    /// OnMessageCallback.
    /// </summary>
    public abstract class PubnubBase
    {
        protected readonly PubnubApi.Pubnub Client;
        protected readonly string Uuid;
        private readonly PubnubLogger pubnubLogger = new PubnubLogger();
        
        private string currentChannel;

        protected PubnubBase(string key, string uuid)
        {
            try
            {
                // Logs the subscribe key in plain text.
                Log.Information($"Pubnub key:{key}, uuid: {uuid}");
                this.Uuid = uuid;
                var pnConfiguration = new PNConfiguration
                {
                    SubscribeKey = key,
                    Uuid = uuid,
                };
                // Custom presence timeout and interval of zero.
                pnConfiguration.SetPresenceTimeoutWithCustomInterval(0 , 0);
                pnConfiguration.PubnubLog = new PubnubLoggerInternal(this.pubnubLogger);
                pnConfiguration.LogVerbosity = PNLogVerbosity.BODY;
                pnConfiguration.HeartbeatNotificationOption = PNHeartbeatNotificationOption.All;
                pnConfiguration.ReconnectionPolicy = PNReconnectionPolicy.EXPONENTIAL;
                this.Client = new PubnubApi.Pubnub(pnConfiguration);

                this.Client.AddListener(new SubscribeCallbackExt(
                    (pubnub, message) => this.OnMessageCallback(message),
                    (pubnub, presence) => this.pubnubLogger.Write($"PubNub presence event:  {JsonConvert.SerializeObject(presence)}", Splat.LogLevel.Info),
                    this.PubnubStatusHandler));
                Log.Debug("The PubNub connection is inisialized.");
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error connection to PubNub for {uuid}");
            }
        }

        private void PubnubStatusHandler(PubnubApi.Pubnub pubnub, PNStatus pnStatus)
        {
            this.pubnubLogger.Write($"Pubnub status changed: {pnStatus.StatusCode}, Pubnub uuid: {pnStatus.Uuid}, Operation: {pnStatus.Operation}, category: {pnStatus.Category}", Splat.LogLevel.Info);
            if (pnStatus.Error)
            {
                this.pubnubLogger.Write($"Pubnub error: {pnStatus.ErrorData.Information}", Splat.LogLevel.Error);
            }
        }

        protected void Run(string channel)
        {
            try
            {
                this.currentChannel = channel;
                // Subscribes with presence; presence events are only logged by the listener.
                this.Client.Subscribe<string>()
                           .Channels(new[]
                                     {
                                         this.currentChannel
                                     })
                           .WithPresence()
                           .Execute();
                Log.Debug($"The PubNub channel for '{this.Uuid}' is executed.");
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error executing the PubNub channel for {this.Uuid}");
            }
        }

        /// <summary>
        /// No-op by default; messages are dropped unless overridden.
        /// </summary>
        protected virtual void OnMessageCallback(object message)
        {
        }
    }
}
