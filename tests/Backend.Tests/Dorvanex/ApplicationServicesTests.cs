using System.Collections.Generic;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Caching;
using Microsoft.Practices.Unity;
using Xunit;

namespace Backend.Tests.Dorvanex
{
    public class ApplicationServicesTests
    {
        public interface IGreeter { string Greet(); }

        public class Greeter : IGreeter
        {
            private readonly IExecutionContext context;
            public Greeter(IExecutionContext context) { this.context = context; }
            /// <summary>
            /// The answer depends on the context the greeter was built with: "root" when it has no
            /// parent.
            /// </summary>
            public string Greet() => context.Parent == null ? "root" : "child";
        }

        public class GreeterApplication : IApplication
        {
            public IDictionary<string, object> Properties;

            public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
            {
                Properties = properties;
                context.Container.RegisterType<IGreeter, Greeter>();
            }
        }

        [Fact]
        public void RegisteredApplicationResolvesThroughAChildContext()
        {
            var properties = new Dictionary<string, object> { { "consumer_src", "test" } };
            var application = ApplicationServices.Instance.RegisterApplication<GreeterApplication>(properties);

            using var child = ApplicationServices.Context.CreateChildContext();

            // Initialize gets the very dictionary passed to RegisterApplication.
            Assert.Same(properties, application.Properties);
            Assert.Same(ApplicationServices.Context, child.Parent);
            // A child container resolves the execution context to the child itself.
            Assert.Same(child, child.Container.Resolve<IExecutionContext>());
            // The type registered in the root is built in the child with the child context.
            Assert.Equal("child", child.Container.Resolve<IGreeter>().Greet());
            Assert.Equal("root", ApplicationServices.Context.Container.Resolve<IGreeter>().Greet());
            // The registered application instance is resolvable from the root container.
            Assert.Same(application, ApplicationServices.Context.Container.Resolve<GreeterApplication>());
        }

        [Fact]
        public void ARootContextStartsWithTheNullCaches()
        {
            using var context = new UnityExecutionContext();

            // A new root context already has the null caches registered, so all three lookups give
            // NullCache.
            Assert.IsType<NullCache>(context.GetObjectCache());
            Assert.IsType<NullCache>(context.GetDeepObjectCache());
            Assert.IsType<NullCache>(context.GetGlobalObjectCache());
        }

        [Fact]
        public void TryRegisterLeavesAnExistingRegistrationAlone()
        {
            using var context = new UnityExecutionContext();
            var container = context.Container;

            // IObjectCache is already registered, so TryRegisterType returns false and NullCache
            // stays.
            Assert.False(container.TryRegisterType<IObjectCache, InMemoryCache>(new ContainerControlledLifetimeManager()));
            Assert.IsType<NullCache>(context.GetObjectCache());

            Assert.True(container.TryRegisterType<IGreeter, Greeter>("named"));
            Assert.False(container.TryRegisterType<IGreeter, Greeter>("named"));
            // A named registration does not count for the unnamed one.
            Assert.True(container.TryRegisterType<IGreeter, Greeter>(new TransientLifetimeManager()));
            Assert.True(container.TryRegisterType<Greeter>());
            // The unnamed Greeter registration now exists, so a second try returns false whatever
            // its lifetime.
            Assert.False(container.TryRegisterType<Greeter>(new ContainerControlledLifetimeManager()));
        }
    }
}
