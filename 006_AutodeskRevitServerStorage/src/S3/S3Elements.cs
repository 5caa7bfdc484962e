using System;
using System.Configuration;
using Amazon.S3;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.RevitServer.Storage.S3
{
    public enum S3CredentialType
    {
        Basic,
        Environment,
        InstanceProfile
    }

    /// <summary>
    /// The bucket and region used when a request names none. A service URL, when set, replaces the
    /// region's AWS endpoint (for an S3-compatible server) and addresses buckets by path.
    /// </summary>
    class S3RegionElement : ConfigurationElement
    {
        [ConfigurationProperty("systemName", DefaultValue = "us-east-1")]
        public string SystemName => (string)this["systemName"];

        [ConfigurationProperty("bucketName")]
        public string BucketName => (string)this["bucketName"];

        [ConfigurationProperty("serviceUrl")]
        public string ServiceUrl => (string)this["serviceUrl"];
    }

    /// <summary>
    /// Upload tuning; 0 keeps the SDK's default.
    /// </summary>
    class S3UploadElement : ConfigurationElement
    {
        [ConfigurationProperty("concurrentRequests", DefaultValue = 0)]
        public int ConcurrentRequests => (int)this["concurrentRequests"];

        [ConfigurationProperty("minSizeBeforePartUpload", DefaultValue = 0L)]
        public long MinSizeBeforePartUpload => (long)this["minSizeBeforePartUpload"];
    }

    /// <summary>
    /// Parallel downloads of several files; 0 keeps the default.
    /// </summary>
    class S3DownloadElement : ConfigurationElement
    {
        [ConfigurationProperty("initParallelNum", DefaultValue = 0)]
        public int InitParallelNum => (int)this["initParallelNum"];

        [ConfigurationProperty("maxParallelNum", DefaultValue = 0)]
        public int MaxParallelNum => (int)this["maxParallelNum"];
    }

    /// <summary>
    /// An upload is retried when S3 refuses its content digest.
    /// </summary>
    class S3MD5ErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex) =>
            ex is AmazonS3Exception s3 && (s3.ErrorCode == "BadDigest" || s3.ErrorCode == "InvalidDigest");
    }
}
