using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    /// A service endpoint: scheme, host, port (-1 for the scheme's default) and path, read from an
    /// &lt;endpoint&gt; element of the endpoint settings or set in code.
    /// </summary>
    public class EndpointElement : ConfigurationElement
    {
        /// <summary>
        /// This is the key of the element in EndpointElementCollection, and GetEndpoint looks
        /// endpoints up by it.
        /// </summary>
        [ConfigurationProperty(ConfigurationConstants.NameProperty, IsKey = true)]
        public string Name
        {
            get => (string)this[ConfigurationConstants.NameProperty];
            set => this[ConfigurationConstants.NameProperty] = value;
        }

        /// <summary>
        /// When the element leaves out the scheme, it is https.
        /// </summary>
        [ConfigurationProperty(ConfigurationConstants.SchemeProperty, DefaultValue = "https")]
        public string Scheme
        {
            get => (string)this[ConfigurationConstants.SchemeProperty];
            set => this[ConfigurationConstants.SchemeProperty] = value;
        }

        [ConfigurationProperty(ConfigurationConstants.HostProperty)]
        public string Host
        {
            get => (string)this[ConfigurationConstants.HostProperty];
            set => this[ConfigurationConstants.HostProperty] = value;
        }

        /// <summary>
        /// -1 rather than 0 stands for no explicit port, so 0 is never read as "use the default".
        /// </summary>
        [ConfigurationProperty(ConfigurationConstants.PortProperty, DefaultValue = -1)]
        public int Port
        {
            // The cast means a configured port must be an integer, or reading the section fails.
            get => (int)this[ConfigurationConstants.PortProperty];
            set => this[ConfigurationConstants.PortProperty] = value;
        }

        [ConfigurationProperty(ConfigurationConstants.PathProperty)]
        public string Path
        {
            get => (string)this[ConfigurationConstants.PathProperty];
            set => this[ConfigurationConstants.PathProperty] = value;
        }
    }
}
