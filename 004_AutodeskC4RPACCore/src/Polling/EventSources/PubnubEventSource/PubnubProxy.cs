/*
 * Wraps a single Pubnub instance built from the given configuration and exposes listener
 * registration and subscribe and unsubscribe calls by channel, so the notification client depends
 * only on IPubnubProxy.
 */
using PubnubApi;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    public class PubnubProxy : IPubnubProxy
    {
        Pubnub _pubnub;

        public PubnubProxy(PNConfiguration pubnubConfig)
        {
            _pubnub = new Pubnub(pubnubConfig);
        }

        public void AddListeners(SubscribeCallback pubNubListener)
        {
            _pubnub.AddListener(pubNubListener);
        }
        public void Subscribe(string channelId)
        {
            // WithPresence is what delivers the presence events that the notification client's
            // handler relies on.
            _pubnub.Subscribe<string>().Channels(new[] { channelId })
                .WithPresence()
                .Execute();
        }
        public void Unsubscribe(string channelId)
        {
            _pubnub.Unsubscribe<string>().Channels(new[] { channelId })
                .Execute();
        }
        public void UnsubscribeAll()
        {
            // Leaves every channel this instance has joined.
            _pubnub.UnsubscribeAll<string>();
        }
    }
}
