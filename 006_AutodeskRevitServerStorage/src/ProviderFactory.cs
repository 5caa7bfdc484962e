using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Autodesk.RevitServer.Storage.Configuration;
using Microsoft.Practices.Unity;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Creates storage back ends by name from one static Unity container that holds the built-in
    /// registrations plus any configured or added later.
    /// </summary>
    public static class ProviderFactory
    {
        private const string UnityConfigSection = "unity-skyscraper-storage";
        private static readonly UnityContainer _container = new UnityContainer();

        /// <summary>
        /// Gets and sets default storage provider name.
        /// </summary>
        public static string DefaultProvider { get; set; }

        /// <summary>
        /// Runs once before first use. It reads the storage section, so a bad storage configuration
        /// fails on the first access to this type.
        /// </summary>
        static ProviderFactory()
        {
            StorageSection storageSection = StorageConfiguration.Section;


            // An absent element or a blank provider value falls back to "fileSystem" below.
            DefaultProviderElement defaultProviderElement = storageSection.DefaultProvider;
            if (defaultProviderElement != null)
                DefaultProvider = defaultProviderElement.Provider;

            if (string.IsNullOrWhiteSpace(DefaultProvider))
                DefaultProvider = "fileSystem";

            // Configure specific 
            _container.RegisterType<IDataStorage, FileSystemDataStorage>("fileSystem");

            // Add AWS S3 provider
            _container.RegisterType<IDataStorage, S3DataStorage>("S3");
        }

        /// <summary>
        /// Look for "unity-skyscraper-storage" section in the App.config. 
        /// This section is not required in the App.config but recommended. Direct
        /// configuration of IDataStorageProvider is possible.
        /// </summary>
        public static void Configure()
        {
            // Loading this section can add registrations to the container or override the built-in
            // ones with the same names.
            var unityConfigurationSection = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigSection);
            if (unityConfigurationSection != null)
            {
                _container.LoadConfiguration(unityConfigurationSection);
            }
            else
            {
                // This overload requires the section; the file-based overload below silently skips
                // a missing one.
                throw new InvalidOperationException(string.Format("Unable to load '{0}' section.", UnityConfigSection));
            }
        }

        /// <summary>
        /// Provide config file name when using unit testing. The section is
        /// still "unity-skyscraper-storage" but the config file that is loaded
        /// must be specified since test runner examines is own config file and not
        /// the test assembly's config file.
        /// </summary>
        /// <param name="configFileName"></param>
        public static void Configure(string configFileName)
        {
            ExeConfigurationFileMap file = new ExeConfigurationFileMap
            { ExeConfigFilename = configFileName };
            // The mapped file is read instead of the host process's own configuration.
            var appConfig = ConfigurationManager.OpenMappedExeConfiguration(
                file, ConfigurationUserLevel.None);

            var unityConfigurationSection = (UnityConfigurationSection)appConfig.GetSection(UnityConfigSection);
            if (unityConfigurationSection != null)
            {
                _container.LoadConfiguration(unityConfigurationSection);
            }
        }

        /// <summary>
        /// Create instance of configured default provider.
        /// </summary>
        /// <returns>Instance of configured default provider.</returns>
        public static IDataStorage CreateDefaultProvider()
        {
            // DefaultProvider is public and settable, so its value when this is called decides
            // which back end is used.
            return CreateProvider(DefaultProvider);
        }

        /// <summary>
        /// Create instance of storage provider based on the parameter name.
        /// </summary>
        /// <param name="providerName">Name of storage provider</param>
        public static IDataStorage CreateProvider(string providerName)
        {
            // Resolving a name that is not registered makes Unity throw a
            // ResolutionFailedException.
            return _container.Resolve<IDataStorage>(providerName);
        }

        /// <summary>
        /// Enumerate registered storage provider names
        /// </summary>
        public static IEnumerable<string> RegisteredProviders()
        {
            // Both named and unnamed registrations of IDataStorage are listed, so an unnamed one
            // shows up as a null name.
            return _container.Registrations
                .Where(reg => reg.RegisteredType == typeof(IDataStorage))
                .Select(reg => reg.Name);
        }

        /// <summary>
        /// Programmatically register storage provider type
        /// </summary>
        public static void RegisterProvider(string providerName, Type dataStorageProviderType)
        {
            Guard.IsNullOrWhiteSpace(providerName, "providerName");
            // Checks that the type implements IDataStorage before registering, so a wrong type
            // fails here rather than when it is resolved.
            Guard.IsType(typeof(IDataStorage), dataStorageProviderType);

            // Registering an existing name replaces the earlier mapping, including the built-in
            // "fileSystem" and "S3".
            _container.RegisterType(typeof(IDataStorage), dataStorageProviderType, providerName);
        }
    }
}
