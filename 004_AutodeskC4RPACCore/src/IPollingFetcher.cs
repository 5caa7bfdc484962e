/*
 * Fetches streams using a model's cache metadata and returns a bool result.
 */
namespace Autodesk.C4R.PAC.Core
{
  public interface IPollingFetcher
  {
    bool FetchStreams(CacheModelMetadata cacheMetadata);
  }
}
