using System.Configuration;

namespace Autodesk.RevitServer.Storage.MessageStore
{
    /// <summary>
    /// Where message results are kept, under the store's root.
    /// </summary>
    public class MessageStoreElement : ConfigurationElement
    {
        [ConfigurationProperty("root", DefaultValue = "messages")]
        public string Root => (string)this["root"];
    }
}
