namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Reports the state of the statistical timeout handlers added to it.
    /// </summary>
    public interface ITimeoutStateCollector
    {
        void AddTimeoutHandler(HttpStatisticalTimeoutHandler handler);
    }
}
