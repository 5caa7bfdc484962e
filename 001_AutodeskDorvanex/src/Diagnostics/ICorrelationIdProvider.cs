/*
 * Contract that returns a correlation identifier string on request.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public interface ICorrelationIdProvider
    {
        string GetCorrelationId();
    }
}
