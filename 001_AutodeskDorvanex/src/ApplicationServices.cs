using System.Collections.Generic;
using Microsoft.Practices.Unity;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// The process's root execution context and the applications registered in it.
    /// </summary>
    public class ApplicationServices
    {
        public static ApplicationServices Instance { get; } = new ApplicationServices();

        public static IExecutionContext Context { get; } = new UnityExecutionContext();

        /// <summary>
        /// Creates the application through the root context's container, registers it there and
        /// initializes it with the given properties.
        /// </summary>
        public T RegisterApplication<T>(IDictionary<string, object> properties) where T : IApplication
        {
            var application = Context.Container.Resolve<T>();
            Context.Container.RegisterInstance(null, application);
            application.Initialize(Context, properties);
            return application;
        }
    }
}
