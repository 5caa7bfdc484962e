/*
 * Wraps Pubnub operations: registers a subscribe callback as a listener and subscribes or
 * unsubscribes channels by id, or all of them.
 */
using PubnubApi;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
  public interface IPubnubProxy
  {
    void AddListeners(SubscribeCallback subscribeCallback);

    void Subscribe(string channelId);

    void Unsubscribe(string channelId);

    void UnsubscribeAll();
  }
}
