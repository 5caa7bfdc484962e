using Microsoft.Practices.Unity;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Extension methods for the Unity dependency injection container that provide try-semantics.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="T" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<T>(this IUnityContainer container, params InjectionMember[] injectionMembers)
        {
            // Only the unnamed registration of T is checked; a registration under a name does not
            // stop this one.
            if (!container.IsRegistered<T>())
            {
                // The check and the registration are two separate calls, so two threads can both
                // pass the check and both register.
                container.RegisterType<T>(injectionMembers);

                // true means this call added the registration; false means an existing one was
                // left untouched, lifetime and injection members included.
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="lifetimeManager">The <see cref="LifetimeManager" /> for this type and name combination</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="T" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager,
            params InjectionMember[] injectionMembers)
        {
            if (!container.IsRegistered<T>())
            {
                container.RegisterType<T>(lifetimeManager, injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="name">Name used to resolve a service</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="T" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<T>(this IUnityContainer container, string name,
            params InjectionMember[] injectionMembers)
        {
            // The check matches this exact name only; registrations of T under other names, or the
            // unnamed one, do not count.
            if (!container.IsRegistered<T>(name))
            {
                container.RegisterType<T>(name, injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="T">Type to register</typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="name">Name used to resolve a service</param>
        /// <param name="lifetimeManager">The <see cref="LifetimeManager" /> for this type and name combination</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="T" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<T>(this IUnityContainer container, string name,
            LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            if (!container.IsRegistered<T>(name))
            {
                container.RegisterType<T>(name, lifetimeManager, injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="TFrom">The type the container will provide when resolving</typeparam>
        /// <typeparam name="TTo">The type that will actually be resolved by the container when asked for <typeparamref name="TFrom" /></typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="TTo" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<TFrom, TTo>(this IUnityContainer container,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            // Only TFrom is checked, so an existing mapping of TFrom to a different type keeps its
            // target and TTo is ignored.
            if (!container.IsRegistered<TFrom>())
            {
                container.RegisterType<TFrom, TTo>(injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="TFrom">The type the container will provide when resolving</typeparam>
        /// <typeparam name="TTo">The type that will actually be resolved by the container when asked for <typeparamref name="TFrom" /></typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="lifetimeManager">The <see cref="LifetimeManager" /> for this type and name combination</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="TTo" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            if (!container.IsRegistered<TFrom>())
            {
                container.RegisterType<TFrom, TTo>(lifetimeManager, injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="TFrom">The type the container will provide when resolving</typeparam>
        /// <typeparam name="TTo">The type that will actually be resolved by the container when asked for <typeparamref name="TFrom" /></typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="name">Name used to resolve a service</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="TTo" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<TFrom, TTo>(this IUnityContainer container, string name,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            // The check is per TFrom and name pair, so the same TFrom can map to different types
            // under different names.
            if (!container.IsRegistered<TFrom>(name))
            {
                container.RegisterType<TFrom, TTo>(name, injectionMembers);

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Registers a type using <i>Unity</i> unless it is registered already in which case it does nothing.
        /// </summary>
        /// <typeparam name="TFrom">The type the container will provide when resolving</typeparam>
        /// <typeparam name="TTo">The type that will actually be resolved by the container when asked for <typeparamref name="TFrom" /></typeparam>
        /// <param name="container">The container instance on which to register</param>
        /// <param name="name">Name used to resolve a service</param>
        /// <param name="lifetimeManager">The <see cref="LifetimeManager" /> for this type and name combination</param>
        /// <param name="injectionMembers">Any injection configuration to be applied each time <typeparamref name="TTo" /> is resolved</param>
        /// <returns><i>true</i> if the type is registered by this call and <i>false</i> if the type is already registered</returns>
        public static bool TryRegisterType<TFrom, TTo>(this IUnityContainer container, string name,
            LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            if (!container.IsRegistered<TFrom>(name))
            {
                container.RegisterType<TFrom, TTo>(name, lifetimeManager, injectionMembers);

                return true;
            }

            return false;
        }
    }
}
