using System.Collections.Generic;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Metadata of the service itself.
    /// </summary>
    public interface IServiceMetadata
    {
        /// <summary>
        /// Gets a version of the service.
        /// </summary>
        /// <returns>Service version.</returns>
        string GetVersion();

        /// <summary>
        /// Gets a name of the service.
        /// </summary>
        /// <returns>Service name.</returns>
        string GetName();

        /// <summary>
        /// Properties by application
        /// </summary>
        IDictionary<string, object> Properties { get; set; }

    }
    
}
