/*
 * Defines a custom configuration section read through System.Configuration, holding a required
 * default storage path, an optional map from model names to storage names, session expiry times
 * and retry settings for contention. Getters validate values or fall back to defaults as they are
 * read, so an empty path or model name is rejected only when its getter is called. Map entries are
 * bare ModelToStorageMapEntry elements keyed by model name.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Configuration
{
    /// <summary>
    /// A custom section from configuration files, "DataStorageService".
    /// </summary>
    class DataStorageServiceConfiguration : ConfigurationSection
    { 
        public DataStorageServiceConfiguration() { }

        [ConfigurationProperty("DefaultStoragePath", IsRequired = true)]
        public string DefaultStoragePath
        {
            get
            {
                // IsRequired only demands that the attribute be present; an empty value gets
                // through loading and is rejected here on every read.
                string defaultStoragePath = (string)this["DefaultStoragePath"];
                if (string.IsNullOrEmpty(defaultStoragePath))
                {
                    throw new Exception("DefaultStoragePath can not be empty");
                }
                return defaultStoragePath;
            }
            set
            {
                this["DefaultStoragePath"] = value;
            }
        }

        [ConfigurationProperty("ModelToStorageMapEntries", IsRequired = false)]
        public ModelToStorageMapEntriesCollection ModelToStorageMapEntries
        {
            // There is no setter, so entries come only from the configuration file.
            get { return (ModelToStorageMapEntriesCollection)this["ModelToStorageMapEntries"]; }
        }

        static TimeSpan DefaultReadSessionExpireTime = new TimeSpan(9, 0, 0);
        [ConfigurationProperty("ReadSessionExpireTime", IsRequired = false)]
        public TimeSpan ReadSessionExpireTime
        {
            get
            {
                TimeSpan expireTime;
                // Falls back to nine hours when the stored text doesn't parse or parses to zero;
                // for example "02:30:00" yields two and a half hours, while "00:00:00" yields nine
                // hours.
                if (!TimeSpan.TryParse(this["ReadSessionExpireTime"].ToString(), out expireTime) || expireTime.Ticks == 0)
                {// Fail to load from config file. Use default value
                    expireTime = DefaultReadSessionExpireTime;
                }

                return expireTime;
            }
        }

        static TimeSpan DefaultWriteSessionExpireTime = new TimeSpan(9, 0, 0);
        [ConfigurationProperty("WriteSessionExpireTime", IsRequired = false)]
        public TimeSpan WriteSessionExpireTime
        {
            get
            {
                TimeSpan expireTime;
                // Uses the same fallback rule as ReadSessionExpireTime, also to nine hours.
                if (!TimeSpan.TryParse(this["WriteSessionExpireTime"].ToString(), out expireTime) || expireTime.Ticks == 0)
                {// Fail to load from config file. Use default value
                    expireTime = DefaultWriteSessionExpireTime;
                }

                return expireTime;
            }
        }

        static TimeSpan DefaultTransactionExpireTime = new TimeSpan(1, 0, 0);
        
        /// <summary>
        /// The uint casts depend on each DefaultValue being typed as uint; the defaults are 0
        /// retries, 100 for the first interval and 6400 for the maximum interval.
        /// </summary>
        [ConfigurationProperty("RetryCountOnContention", IsRequired = false, DefaultValue = (uint)0)]
        public uint RetryCountOnContention
        {
            get
            {
                return (uint)(this["RetryCountOnContention"]);
            }
        }

        [ConfigurationProperty("FirstRetryIntervalOnContention", IsRequired = false, DefaultValue = (uint)100)]
        public uint FirstRetryIntervalOnContention
        {
            get
            {
                return (uint)(this["FirstRetryIntervalOnContention"]);
            }
        }

        [ConfigurationProperty("MaxRetryIntervalOnContention", IsRequired = false, DefaultValue = (uint)6400)]
        public uint MaxRetryIntervalOnContention
        {
            get
            {
                return (uint)(this["MaxRetryIntervalOnContention"]);
            }
        }
    }

    class ModelToStorageMapEntriesCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ModelToStorageMapEntryElement();
        }

        /// <summary>
        /// Entries are keyed by ModelName, whose getter throws for an empty name, so such an entry
        /// fails as soon as the collection asks for its key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ModelToStorageMapEntryElement)element).ModelName;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // With BasicMap and the ElementName below, each entry appears as a bare
                // ModelToStorageMapEntry element, without add, remove or clear tags.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "ModelToStorageMapEntry";
            }
        }
    }

    public class ModelToStorageMapEntryElement : ConfigurationElement
    {
        [ConfigurationProperty("ModelName", IsRequired = true)]
        public string ModelName
        {
            get
            {
                string modelName = (string)this["ModelName"];
                if (string.IsNullOrEmpty(modelName))
                {
                    throw new Exception("ModelName can not be empty");
                }
                return modelName;
            }
            set
            {
                this["ModelName"] = value;
            }
        }

        [ConfigurationProperty("StorageName", IsRequired = false)]
        public string StorageName
        {
            get
            {
                // This value is optional and not validated, unlike ModelName.
                return (string)this["StorageName"];
            }
            set
            {
                this["StorageName"] = value;
            }
        }
    }
}
