using Autodesk.C4R.PAC.Core.Polling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.C4R.PAC.Core.Polling
{
  /// <summary>
  /// Keeps the set of models that may need polling and forwards flush and suspend or resume
  /// requests to the notification source.
  /// </summary>
  public interface IActiveModelsProvider
  {
    /// <summary>
    /// Resubscribes to Pubnub channel corresponding to given model
    /// </summary>
    void AddModel(Guid modelGuid);

    /// <summary>
    /// Unsubscribes from Pubnub channel corresponding to given model
    /// </summary>
    /// <param name="modelGuid">Guid identifying given model</param>
    void RemoveModel(Guid modelGuid);

    /// <summary>
    /// Gets list of models that may require polling and doesn't seem to be actively synchronized
    /// </summary>
    List<Guid> GetActiveModels();

    /// <summary>
    /// Tells pubnub event source to force polling activity for given model
    /// </summary>
    /// <param name="modelGuid">Guid identifying model to be polled explicitly</param>
    void FlushModelActivity(Guid modelGuid);

    /// <summary>
    /// Makes this instance of active models provider suspend listening for events.
    /// </summary>
    void SuspendEventListening();

    /// <summary>
    /// Makes this instance of active models provider resume listening for events.
    /// </summary>
    void ResumeEventsListening();
  }
}
