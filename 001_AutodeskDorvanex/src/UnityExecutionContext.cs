using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Diagnostics;
using Microsoft.Practices.Unity;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// An execution context over a Unity container. A child context has a child container, so it
    /// sees its parent's registrations and keeps its own; each context has its own log item, and
    /// its container resolves <see cref="IExecutionContext"/> to the context itself.
    /// </summary>
    public class UnityExecutionContext : IExecutionContext
    {
        public UnityExecutionContext() : this(new UnityContainer(), null)
        {
            Container.RegisterInstance<ILog>(null, new ConsoleLog("Dorvanex"));
            Container.RegisterInstance<IMetricsLog>(null, new LogMetricsLog(this.GetLogger()));
            this.InitializeCaching();
        }

        private UnityExecutionContext(IUnityContainer container, IExecutionContext parent)
        {
            Container = container;
            Parent = parent;
            Container.RegisterInstance<IExecutionContext>(null, this);
            Container.RegisterInstance(null, new LogItem());
        }

        public IUnityContainer Container { get; }

        public IExecutionContext Parent { get; }

        public IExecutionContext CreateChildContext() => new UnityExecutionContext(Container.CreateChildContainer(), this);

        public void Dispose() => Container.Dispose();
    }
}
