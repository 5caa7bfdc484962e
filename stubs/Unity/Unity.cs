// Stand-in for the Unity 4 library (Microsoft.Practices.Unity), which is not served: only the
// members the parts call, each handing on to the served Unity 5 container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer : IDisposable
    {
        IEnumerable<global::Unity.IContainerRegistration> Registrations { get; }

        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers);

        IUnityContainer RegisterInstance(Type type, string name, object instance, LifetimeManager lifetimeManager);

        object Resolve(Type type, string name, params ResolverOverride[] resolverOverrides);

        bool IsRegistered(Type type, string name);

        IUnityContainer CreateChildContainer();
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer inner;

        public UnityContainer() : this(new global::Unity.UnityContainer())
        {
        }

        private UnityContainer(global::Unity.IUnityContainer inner)
        {
            this.inner = inner;
        }

        public IEnumerable<global::Unity.IContainerRegistration> Registrations => inner.Registrations;

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            inner.RegisterType(from, to, name, (global::Unity.Lifetime.ITypeLifetimeManager)lifetimeManager?.Create(),
                injectionMembers.Select(m => m.Inner).ToArray());
            return this;
        }

        public IUnityContainer RegisterInstance(Type type, string name, object instance, LifetimeManager lifetimeManager)
        {
            inner.RegisterInstance(type, name, instance, (global::Unity.Lifetime.IInstanceLifetimeManager)lifetimeManager?.Create());
            return this;
        }

        public object Resolve(Type type, string name, params ResolverOverride[] resolverOverrides)
        {
            return inner.Resolve(type, name, resolverOverrides.SelectMany(o => o.Inner).ToArray());
        }

        public bool IsRegistered(Type type, string name) => inner.IsRegistered(type, name);

        public IUnityContainer CreateChildContainer() => new UnityContainer(inner.CreateChildContainer());

        public void Dispose() => inner.Dispose();
    }

    public abstract class LifetimeManager
    {
        /// <summary>
        /// A new inner manager is made for each registration, so one LifetimeManager can be passed
        /// to several registrations here, unlike Unity 4, which throws when a lifetime manager that
        /// is already in use is registered again.
        /// </summary>
        internal abstract global::Unity.Lifetime.LifetimeManager Create();
    }

    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.LifetimeManager Create() => new global::Unity.Lifetime.ContainerControlledLifetimeManager();
    }

    public class TransientLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.LifetimeManager Create() => new global::Unity.Lifetime.TransientLifetimeManager();
    }

    public abstract class InjectionMember
    {
        internal abstract global::Unity.Injection.InjectionMember Inner { get; }
    }

    public abstract class ResolverOverride
    {
        internal abstract IEnumerable<global::Unity.Resolution.ResolverOverride> Inner { get; }
    }

    public class ParameterOverride : ResolverOverride
    {
        private readonly string name;
        private readonly object value;

        public ParameterOverride(string parameterName, object parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }

        internal override IEnumerable<global::Unity.Resolution.ResolverOverride> Inner
        {
            get { yield return new global::Unity.Resolution.ParameterOverride(name, value); }
        }
    }

    public class ParameterOverrides : ResolverOverride, IEnumerable<ParameterOverride>
    {
        private readonly List<ParameterOverride> overrides = new List<ParameterOverride>();

        public void Add(string parameterName, object parameterValue) => overrides.Add(new ParameterOverride(parameterName, parameterValue));

        internal override IEnumerable<global::Unity.Resolution.ResolverOverride> Inner => overrides.SelectMany(o => o.Inner);

        public IEnumerator<ParameterOverride> GetEnumerator() => overrides.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<T>(this IUnityContainer container, params InjectionMember[] injectionMembers)
            => container.RegisterType(null, typeof(T), null, null, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
            => container.RegisterType(null, typeof(T), null, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers)
            => container.RegisterType(null, typeof(T), name, null, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
            => container.RegisterType(null, typeof(T), name, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), null, null, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), name, null, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), name, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, string name, params InjectionMember[] injectionMembers)
            => container.RegisterType(from, to, name, null, injectionMembers);

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, string name, T instance)
            => container.RegisterInstance(typeof(T), name, instance, new ContainerControlledLifetimeManager());

        public static T Resolve<T>(this IUnityContainer container, params ResolverOverride[] overrides)
            => (T)container.Resolve(typeof(T), null, overrides);

        public static T Resolve<T>(this IUnityContainer container, string name, params ResolverOverride[] overrides)
            => (T)container.Resolve(typeof(T), name, overrides);

        public static bool IsRegistered<T>(this IUnityContainer container) => container.IsRegistered(typeof(T), null);

        public static bool IsRegistered<T>(this IUnityContainer container, string name) => container.IsRegistered(typeof(T), name);
    }
}
