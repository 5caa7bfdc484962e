using System;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// AwsEnvironment is used to store Aws environment data
    /// </summary>
    internal static class AwsEnvironment
    {
        private const string AwsMetaTag = "x-amz-meta-";

        /// <summary>
        /// Gets the checksum header.
        /// </summary>
        public static String ChecksumHeader
        {
            // The header is the metadata prefix joined to the suffix, giving
            // "x-amz-meta-ads-sha512". It is the name the checksum is looked up under in the
            // response headers.
            get { return AwsMetaTag + ChecksumSuffix; }
        }

        /// <summary>
        /// Gets the checksum suffix.
        /// </summary>
        public static String ChecksumSuffix
        {
            get { return "ads-sha512"; }
        }
    }
}
