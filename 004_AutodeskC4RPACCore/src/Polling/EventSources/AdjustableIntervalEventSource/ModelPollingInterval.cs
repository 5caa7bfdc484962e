/*
 * Polling interval choices; each numeric value equals the interval length in minutes.
 */
namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
  public enum ModelPollingInterval
  {
    Every2mins = 2,
    Every5mins = 5,
    Every10mins = 10,
    Every20mins = 20,
    Every60mins = 60
  }
}
