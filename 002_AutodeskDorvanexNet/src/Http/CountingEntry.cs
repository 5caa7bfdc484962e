/*
 * Holds one running count, which Increment raises by one on each call.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    public class CountingEntry
    {
        public long Value { get; private set; }

        public void Increment()
        {
            Value++;
        }
    }
}
