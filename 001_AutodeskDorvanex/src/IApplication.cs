using System.Collections.Generic;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Interface for a service application.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Initializes the application setup.
        /// </summary>
        /// <param name="context">Execution context.</param>
        /// <param name="properties">Configuration dictionary.</param>
        void Initialize(IExecutionContext context, IDictionary<string, object> properties);
    }
}
