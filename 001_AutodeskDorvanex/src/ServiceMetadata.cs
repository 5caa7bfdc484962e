using System.Collections.Generic;

namespace Autodesk.Dorvanex
{
    /// <inheritdoc />
    public class ServiceMetadata : IServiceMetadata
    {
        private readonly string _version;
        private readonly string _name;

        /// <inheritdoc />
        public IDictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="name">The name of this service.</param>
        /// <param name="version">The version number of this service.</param>
        public ServiceMetadata(string name, string version)
        {
            _name = name;
            _version = version;
            // Properties starts empty but has a public setter, so callers can replace it, null
            // included.
            Properties = new Dictionary<string, object>();
        }

        /// <inheritdoc />
        public string GetVersion()
        {
            return _version;
        }

        /// <inheritdoc />
        public string GetName()
        {
            return _name;
        }

        /// <summary>
        /// Gets the string representation of this class.
        /// </summary>
        /// <returns>A concatenation of the service name and version components.</returns>
        public override string ToString()
        {
            // For name "search" and version "1.2" this gives "search_1.2". A null part becomes an
            // empty string, so null name gives "_1.2".
            return _name + '_' + _version;
        }
    }
}
