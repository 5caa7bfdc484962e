using Microsoft.Practices.Unity;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// The loggers and log items of an execution context.
    /// </summary>
    public static class ExecutionContextDiagnosticsExtensions
    {
        public static ILog GetLogger(this IExecutionContext context) => context.Container.Resolve<ILog>();

        public static ILog GetLogger(this IExecutionContext context, string name) => new ConsoleLog(name);

        /// <summary>
        /// The log item of this context, the same for every call.
        /// </summary>
        public static LogItem GetLogItem(this IExecutionContext context) => context.Container.Resolve<LogItem>();

        public static LogItem GetNewLogItem(this IExecutionContext context) => new LogItem();

        public static IMetricsLog GetMetricsLogger(this IExecutionContext context) => context.Container.Resolve<IMetricsLog>();
    }
}
