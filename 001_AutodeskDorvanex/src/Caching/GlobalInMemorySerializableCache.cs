/*
 * Exposes the serializability-checking in-memory cache under the IGlobalObjectCache contract.
 */
namespace Autodesk.Dorvanex.Caching
{
    public class GlobalInMemorySerializableCache : InMemorySerializableCache, IGlobalObjectCache
    {
    }

}
