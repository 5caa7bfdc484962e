/*
 * Contract exposing a readable and writable Name for metrics.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public interface IMetricsMetadata
    {
        string Name { get; set; }
    }
}
