/*
 * Polling states with fixed numeric values, where zero means not subscribed.
 */
namespace Autodesk.C4R.PAC.Core.Polling
{
  public enum PollingStatus
  {
    NotSubscribed = 0,
    EventsPresent = 1,
    EventsAbsent = 2,
    Outdated = 3
  }
}
