/*
 * Exposes the shared MemoryCache-backed cache under the IDeepObjectCache contract.
 */
using System.Runtime.Caching;

namespace Autodesk.Dorvanex.Caching
{
    public class DeepInMemoryCache : InMemoryCache, IDeepObjectCache
    {
    }
}
