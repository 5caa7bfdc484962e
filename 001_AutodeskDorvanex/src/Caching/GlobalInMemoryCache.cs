/*
 * Exposes the MemoryCache-backed InMemoryCache under the IGlobalObjectCache contract.
 */
using System.Runtime.Caching;

namespace Autodesk.Dorvanex.Caching
{
    public class GlobalInMemoryCache : InMemoryCache, IGlobalObjectCache
    {
    }

    
}
