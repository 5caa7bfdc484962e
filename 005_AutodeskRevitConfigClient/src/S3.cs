using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO
    
    /// <summary>
    /// S3 details
    /// </summary>
    public class S3
    {
        /// <summary>
        /// S3 ctor
        /// </summary>
        /// <param name="bucketName">BucketName</param>
        /// <param name="region">Region</param>
        /// <param name="streamTemplate">StreamTemplate</param>
        [JsonConstructor]
        public S3(string bucketName, string region, string streamTemplate)
        {
            // These values are returned unchanged by the wrapper's S3 getters.
            BucketName = bucketName;
            Region = region;
            StreamTemplate = streamTemplate;
        }

        /// <summary>
        /// S3 bucket name
        /// </summary>
        [JsonRequired]
        public string BucketName { get; }

        /// <summary>
        /// S3 Region
        /// </summary>
        [JsonRequired]
        public string Region { get; }

        /// <summary>
        /// S3 studio template
        /// </summary>
        [JsonRequired]
        public string StreamTemplate { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
