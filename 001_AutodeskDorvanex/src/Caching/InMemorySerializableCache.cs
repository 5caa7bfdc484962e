/*
 * Rejects values that BinaryFormatter cannot serialize by serializing each one to a throwaway
 * stream before it is stored. The bytes are then discarded, and the original object is what gets
 * cached.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Autodesk.Dorvanex.Caching
{
    public class InMemorySerializableCache : InMemoryCache
    {
        protected override void AssertObjectIsSerializeable(object value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
            }
        }
    }
}
