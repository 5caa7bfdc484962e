/*
 * Serializes a whole HTTP response, with its status line, headers and body, into application/http
 * bytes, buffering streamed content first so it can be read in full.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
  public static class HttpResponseMessageExtensions
  {
    public static async Task<byte[]> SerializeToByteArrayAsync(this HttpResponseMessage response)
    {
      // load the (streamed) content into a buffer before serialization
      if (response.Content != null)
      {
          await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
      }

      var messageContent = new HttpMessageContent(response);
      return await messageContent.ReadAsByteArrayAsync().ConfigureAwait(false);
    }
  }
}
