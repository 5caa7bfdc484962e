namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// How the waits between retries grow.
    /// </summary>
    public enum RetryStrategyType
    {
        NoRetry,
        ExponentialBackoff,
        Fixed,
        Progressive
    }
}
