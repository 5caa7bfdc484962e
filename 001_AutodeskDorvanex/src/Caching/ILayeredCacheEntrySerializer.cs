namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// Converts a LayeredCacheEntry to bytes and back. Deserialize is expected to reverse
    /// Serialize.
    /// </summary>
    public interface ILayeredCacheEntrySerializer
    {
        /// <summary>
        /// Serializes a cache entry.
        /// </summary>
        /// <param name="entry">Cache entry to serialize.</param>
        /// <returns>The serialized cache entry.</returns>
        byte[] Serialize(LayeredCacheEntry entry);

        /// <summary>
        /// Deserializes a cache entry
        /// </summary>
        /// <param name="bytes">Serialized cache entry.</param>
        /// <returns>The deserialized cache entry.</returns>
        LayeredCacheEntry Deserialize(byte[] bytes);
    }
}
