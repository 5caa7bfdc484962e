/*
 * Resolves the three cache contracts from the Unity container of an execution context, and
 * registers NullCache as the implementation for each of them. The getters need some registration
 * for their contract. With a container-controlled lifetime, each registration resolves to one
 * instance per container.
 */
using Microsoft.Practices.Unity;

namespace Autodesk.Dorvanex.Caching
{
    public static class IExecutionContextCacheExtensions
    {
        public static IObjectCache GetObjectCache(this IExecutionContext context)
        {
            return context.Container.Resolve<IObjectCache>();
        }

        public static IDeepObjectCache GetDeepObjectCache(this IExecutionContext context)
        {
            return context.Container.Resolve<IDeepObjectCache>();
        }

        public static IGlobalObjectCache GetGlobalObjectCache(this IExecutionContext context)
        {
            return context.Container.Resolve<IGlobalObjectCache>();
        }

        internal static void InitializeCaching(this IExecutionContext context)
        {
            var container = context.Container;
            // InitializeCaching must run before the getters are used, so that each contract can be
            // resolved.
            container.TryRegisterType<IObjectCache, NullCache>(new ContainerControlledLifetimeManager());
            container.TryRegisterType<IDeepObjectCache, NullCache>(new ContainerControlledLifetimeManager());
            container.TryRegisterType<IGlobalObjectCache, NullCache>(new ContainerControlledLifetimeManager());
        }
    }
}
