namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Known keys for metadata in storage service requests.
    /// </summary>
    public static class MetadataTags
    {
        /// <summary>
        /// Storage location for objects
        /// Key for DataLocation metadata tag.
        /// Value for DataLocation metadata tag must be of type string.
        /// </summary>
        public const string DataLocation = "DataLocation";

        /// <summary>
        /// AWS region for binary objects
        /// Key for Region metadata tag.
        /// Value for Region metadata tag must be of type <see cref="AWSAccountInfo"/>.
        /// </summary>
        public const string Region = "Region";

        /// <summary>
        /// AWS temporary credentials
        /// Key for TemporaryCredentials metadata tag.
        /// Value for TemporaryCredentials metadata tag must be of type <see cref="AWSAccountInfo"/>.
        /// </summary>
        public const string TemporaryCredentials = "TemporaryCredentials";

        /// <summary>
        /// Attempt to extract typed value for metadata tag.
        /// </summary>
        /// <typeparam name="T">Type for expected extracted value</typeparam>
        /// <param name="request">Storage service request which contains metadata</param>
        /// <param name="tag">Metadata identifier</param>
        /// <param name="value">Typed value of metadata tag</param>
        /// <returns>True if <paramref name="tag"/> found in <paramref name="request"/>, 
        /// otherwise false</returns>
        public static bool TryGetValue<T>(IRequest request, string tag, out T value)
        {
            // Metadata is read without a null check, so this relies on requests creating Metadata
            // in their constructors.
            Guard.IsNull(request, "request");
            Guard.IsNull(tag, "tag");

            // value is assigned before the lookup so the out parameter holds default(T) when the
            // tag is missing.
            value = default(T);

            object rvalue;
            if (request.Metadata.TryGetValue(tag, out rvalue))
            {
                // The direct cast throws InvalidCastException when the stored object is not a T. A
                // missing tag returns false instead of throwing.
                value = (T)rvalue;
                return true;
            }

            return false;
        }
    }
}
