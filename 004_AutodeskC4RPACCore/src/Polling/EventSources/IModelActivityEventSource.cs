using Autodesk.C4R.PAC.Core.Polling;
using System;
using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources
{
  /// <summary>
  /// Tracks a set of models and reports when new SWC activity is available for them, so that
  /// polling can be driven for each model.
  /// </summary>
  public interface IModelActivityEventSource
  {
    /// <summary>
    /// Add a new model to be monitored for ModelChanged events
    /// </summary>
    /// <param name="modelGuid">Current model that will be monitored for new SWCs</param>
    void AddModel(Guid modelGuid);

    /// <summary>
    /// Remove a model from the list of models to be monitored
    /// </summary>
    /// <param name="modelGuid">Model no longer being monitored for events</param>
    void RemoveModel(Guid modelGuid);

    /// <summary>
    /// Get a list of models being monitored along with their polling states
    /// </summary>
    /// <returns>A list of model statuses for every model monitored for new SWC events</returns>
    List<ModelPollingStatus> GetModelStatuses();

    /// <summary>
    /// Force an early check for new SWC events for a given model
    /// </summary>
    /// <param name="modelGuid">Specific model to check for new SWCs</param>
    void FlushModelActivity(Guid modelGuid);

    /// <summary>
    /// Makes this instance of model activity event source resume listening for events.
    /// </summary>
    void ResumeEventsListening();

    /// <summary>
    /// Suspends listening for events by this instance of the mode activity event source.
    /// </summary>
    void SuspendEventListening();
  }
}
