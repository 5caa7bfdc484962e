using System.Configuration;
using Autodesk.RevitServer.Storage.S3;

namespace Autodesk.RevitServer.Storage.Configuration
{
    /// <summary>
    /// The &lt;revitServerStorage&gt; section of the application's configuration file; a missing
    /// section reads as all defaults.
    /// </summary>
    public static class StorageConfiguration
    {
        public const string SectionName = "revitServerStorage";

        public static StorageSection Section { get; } =
            ConfigurationManager.GetSection(SectionName) as StorageSection ?? new StorageSection();
    }

    public class StorageSection : ConfigurationSection
    {
        [ConfigurationProperty("defaultProvider")]
        public DefaultProviderElement DefaultProvider => (DefaultProviderElement)this["defaultProvider"];

        [ConfigurationProperty("keyPath")]
        public KeyPathElement KeyPath => (KeyPathElement)this["keyPath"];

        [ConfigurationProperty("fileSystem")]
        public FileSystemElement FileSystem => (FileSystemElement)this["fileSystem"];

        [ConfigurationProperty("s3")]
        internal S3Configuration S3 => (S3Configuration)this["s3"];
    }

    public class DefaultProviderElement : ConfigurationElement
    {
        [ConfigurationProperty("provider")]
        public string Provider => (string)this["provider"];
    }

    /// <summary>
    /// Formats of a model's folder ({0} project, {1} model) and of a model data key (plus {2} key).
    /// </summary>
    public class KeyPathElement : ConfigurationElement
    {
        [ConfigurationProperty("modelDataFormat", DefaultValue = "{0}/{1}/{2}")]
        public string ModelDataFormat => (string)this["modelDataFormat"];

        [ConfigurationProperty("pathFormat", DefaultValue = "{0}/{1}")]
        public string PathFormat => (string)this["pathFormat"];
    }

    /// <summary>
    /// The folder that the "fileSystem" provider keeps its data in.
    /// </summary>
    public class FileSystemElement : ConfigurationElement
    {
        [ConfigurationProperty("root", DefaultValue = "storage")]
        public string Root => (string)this["root"];
    }
}
