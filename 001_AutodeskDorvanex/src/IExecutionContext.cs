using Microsoft.Practices.Unity;
using System;


namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Provides method to retrieve implementation for DI.
    /// </summary>
    public interface IExecutionContext : IDisposable
    {
        /// <summary>
        /// Resolves the implementation for DI.
        /// </summary>
        IUnityContainer Container { get; }

        /// <summary>
        /// Create a child execution context from current one.
        /// </summary>
        /// <returns>The child execution context.</returns>
        IExecutionContext CreateChildContext();

        /// <summary>
        /// Current context's parent context.
        /// </summary>
        IExecutionContext Parent { get; }
    }
}
