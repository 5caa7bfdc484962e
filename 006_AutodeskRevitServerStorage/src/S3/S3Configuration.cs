/*
 * Maps an S3 settings element in the application configuration onto typed properties.
 * S3Configuration exposes five optional child elements, and S3CredentialsElement exposes the
 * credential kind and an access key pair. Every getter reads the base ConfigurationElement indexer
 * by the name declared in the attribute above it and casts the result, so the two names must stay
 * identical.
 */
using System.Configuration;
using Autodesk.RevitServer.Storage.MessageStore;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// This component is to represent section in the Unity configuration
    /// element. 
    ///  &lt;unity-skyscraper&gt;
    ///     &lt;sections&gt;
    ///         &lt;section assembly="Autodesk.BigData.Storage" type="Autodesk.BigData.Storage.S3.S3Extension" /&gt;
    ///      &lt;/sections&gt;
    ///      &lt;s3
    ///        region="us-west-2"
    ///        serviceURL="s3-us-west-2.amazonaws.com"
    ///      /&gt;
    ///  &lt;/unity-skyscraper&gt;
    /// </summary>
    class S3Configuration : ConfigurationElement
    {
        [ConfigurationProperty("credentials", IsRequired = false)]
        public S3CredentialsElement Credentials
        {
            get
            {
                // The cast relies on the framework having built this child as the declared
                // property type, S3CredentialsElement.
                return (S3CredentialsElement)this["credentials"];
            }
        }

        [ConfigurationProperty("region", IsRequired = false)]
        public S3RegionElement Region
        {
            get
            {
                return (S3RegionElement)this["region"];
            }
        }

        [ConfigurationProperty("messageStore", IsRequired = false)]
        public MessageStoreElement MessageStore
        {
            get
            {
                return (MessageStoreElement)this["messageStore"];
            }
        }

        [ConfigurationProperty("upload", IsRequired = false)]
        public S3UploadElement Upload
        {
            get
            {
                return (S3UploadElement)this["upload"];
            }
        }

        [ConfigurationProperty("download", IsRequired = false)]
        public S3DownloadElement Download
        {
            get
            {
                return (S3DownloadElement)this["download"];
            }
        }
    }

    /// <summary>
    /// Child element of the S3 settings that says how AWS credentials are obtained.
    /// </summary>
    class S3CredentialsElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the kind of AWS S3 credentials
        /// </summary>
        [ConfigurationProperty("type", IsRequired = false, DefaultValue = S3CredentialType.InstanceProfile)]
        public S3CredentialType CredentialsType
        {
            get
            {
                // When the type attribute is absent, the declared DefaultValue makes this return
                // InstanceProfile.
                return (S3CredentialType)this["type"];
            }
        }


        [ConfigurationProperty("AWSAccessKey", IsRequired = false)]
        public string AccessKey
        {
            get
            {
                // Read as raw text; nothing here checks that both keys are present or that they
                // agree with CredentialsType.
                return (string)this["AWSAccessKey"];
            }
        }

        [ConfigurationProperty("AWSSecretKey", IsRequired = false)]
        public string SecretKey
        {
            get
            {
                return ((string)this["AWSSecretKey"]);
            }
        }
    }
}
