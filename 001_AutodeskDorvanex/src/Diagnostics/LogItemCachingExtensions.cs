namespace Autodesk.Dorvanex.Diagnostics
{
	/// <summary>
	/// Contains Extensions to the <see cref="LogItem"/> methods to support <see cref="CachingFacet"/> implementation.
	/// </summary>
	public static class LogItemCachingExtensions
	{
		/// <summary>
		/// Is the information about <see cref="CachingFacet"/> of the current method on current request.
		/// </summary>
		public static void Caching(this LogItem item, string key, bool hitOrMiss)
		{
			// The facet is registered before its fields are set, so the item always lists
			// "caching" whenever the key and hit flag are present.
			item.AddIncludedFacet(CachingFacet.FacetName);
			item.SetCachingKey(key);
			item.SetCachingHitOrMiss(hitOrMiss);
		}

		/// <summary>
		/// Indexer assignment replaces any earlier key and does not throw on a repeat.
		/// </summary>
		public static void SetCachingKey(this LogItem item, string key) => item.Properties[CachingFacet.Key] = key;

		public static void SetCachingHitOrMiss(this LogItem item, bool hitOrMiss) => item.Properties[CachingFacet.Hit] = hitOrMiss;

		public static void SetCachingOperation(this LogItem item, CachingFacet.CachingOperation operation) => item.Properties[CachingFacet.Operation] = operation;
	}
}
