/*
 * Initialized with a per-model SWC-finished callback, then subscribes or unsubscribes models one
 * at a time or all at once.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
  public interface IPubnubNotificationClient
  {
    bool Initialize(Action<Guid> onSwcFinishedCallback);

    bool Subscribe(Guid modelGuid);

    void UnsubscribeAllModels();

    void Unsubscribe(Guid modelId);
  }
}
