using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    /// The &lt;endpointSettings&gt; section of the &lt;dorvanex&gt; group: named endpoints.
    /// </summary>
    public class EndpointSettings : ConfigurationSection
    {
        [ConfigurationProperty(ConfigurationConstants.EndpointsProperty)]
        public EndpointElementCollection Endpoints => (EndpointElementCollection)this[ConfigurationConstants.EndpointsProperty];
    }

    [ConfigurationCollection(typeof(EndpointElement), AddItemName = ConfigurationConstants.EndpointProperty)]
    public class EndpointElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Returns null when no endpoint has that name.
        /// </summary>
        public EndpointElement GetEndpoint(string name) => (EndpointElement)BaseGet(name);

        protected override ConfigurationElement CreateNewElement() => new EndpointElement();

        protected override object GetElementKey(ConfigurationElement element) => ((EndpointElement)element).Name;
    }

    /// <summary>
    /// The settings sections of the application's configuration file.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The endpoint settings, or an empty section when the file has none.
        /// </summary>
        public static EndpointSettings EndpointSettings =>
            ConfigurationManager.GetSection(ConfigurationConstants.SectionGroupName + "/" + ConfigurationConstants.EndpointsSection) as EndpointSettings
            ?? new EndpointSettings();
    }
}
