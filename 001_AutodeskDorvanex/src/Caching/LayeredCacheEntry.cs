using System;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// An entry of a layered cache, turned to bytes and back by <see cref="ILayeredCacheEntrySerializer"/>.
    /// </summary>
    [Serializable]
    public class LayeredCacheEntry
    {
    }
}
