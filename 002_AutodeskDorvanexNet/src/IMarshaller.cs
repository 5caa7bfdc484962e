using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Turns one form of a message into another.
    /// </summary>
    public interface IMarshaller<in TInput, TOutput>
    {
        Task<TOutput> MarshalAsync(TInput input);
    }
}
