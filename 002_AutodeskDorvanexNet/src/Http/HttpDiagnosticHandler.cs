using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// A <see cref="HttpClient"/> <see cref="DelegatingHandler"/> implementation that provides
    /// diagnostic logging and performance monitoring capabilities.
    /// </summary>
    public class HttpDiagnosticHandler : DelegatingHandler
    {
        private readonly ILog _log;
        private readonly string _name;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpDiagnosticHandler"/> class using the specified service name.
        /// </summary>
        /// <param name="name"></param>
        public HttpDiagnosticHandler(string name)
        {
            Guard.IsNullOrWhiteSpace(name, nameof(name));

            _name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpDiagnosticHandler"/> class using the specified service name and <see cref="ILog"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="logger"></param>
        public HttpDiagnosticHandler(string name, ILog logger) : this(name)
        {
            Guard.IsNull(logger, nameof(logger));

            _log = logger;
        }

        /// <summary>
        /// Defines a function that determines whether the <see cref="HttpRequestMessage"/> should be recorded
        /// in the <see cref="ILog"/> and <see cref="IMetricsLog"/> diagnostics;
        /// </summary>
        /// <remarks>
        /// This filter is obsolete; use of <see cref="DiagnosticLogFilter"/> should be preferred over this filter.
        /// </remarks>
        [Obsolete("This filter is obsolete, please use DiagnosticLogFilter and StatisticsFilter")]
        public Func<HttpRequestMessage, bool> DiagnosticsFilter
        {
            get
            {
                // With no DiagnosticLogFilter set this delegate throws when invoked; it passes a
                // null response to the newer filter.
                return request => DiagnosticLogFilter(request, null);
            }
            set
            {
                // The wrapped filter ignores the response, so only the request decides.
                DiagnosticLogFilter = (request, response) => value(request);
            }
        }

        /// <summary>
        /// Defines a function that determines whether the <see cref="HttpRequestMessage"/> and <see cref="HttpResponseMessage"/>
        /// should be recorded in the <see cref="ILog"/> and <see cref="IMetricsLog"/> diagnostics;
        /// </summary>
        /// <remarks>
        /// Entries will always be recorded until this filter has been set.
        /// </remarks>
        public Func<HttpRequestMessage, HttpResponseMessage, bool> DiagnosticLogFilter { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            Exception exception = null;
            // Starts true so that a failure before the filter runs is still recorded.
            bool recordDiagnostics = true;
            var timer = Stopwatch.StartNew();

            try
            {
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // The filter returning false suppresses the log entry; true or no filter at all
                // keeps it. Metrics below are recorded either way.
                recordDiagnostics = DiagnosticLogFilter?.Invoke(request, response) != false;
            }
            catch (Exception ex)
            {
                // A failed call is always logged, whatever the filter would have said.
                recordDiagnostics = true;
                // The innermost exception is logged so that wrapping exceptions do not hide the
                // real cause; the original is still rethrown unchanged.
                exception = ex.GetBaseException();

                throw;
            }
            finally
            {
                timer.Stop();

                long duration = timer.ElapsedMilliseconds;
                // With no execution context on the request, the shared application context
                // supplies a fresh log item and the loggers.
                IExecutionContext context = request.GetExecutionContext();
                LogItem logItem;
                IMetricsLog metricsLog;
                ILog logger;

                if (context != null)
                {
                    logItem = context.GetLogItem();
                    metricsLog = context.GetMetricsLogger();
                    // A logger given to the constructor takes precedence over the context's
                    // logger.
                    logger = _log ?? context.GetLogger();
                }
                else
                {
                    logItem = ApplicationServices.Context.GetNewLogItem();
                    metricsLog = ApplicationServices.Context.GetMetricsLogger();
                    logger = _log ?? ApplicationServices.Context.GetLogger();
                }

                if (recordDiagnostics)
                {
                    logItem
                        .SetDuration(duration);

                    logItem
                        .SetSourceService(_name);

                    logItem
                        .Http(request);

                    if (response != null)
                    {
                        logItem
                            .Http(response);
                    }

                    if (exception != null)
                    {
                        logItem
                            .Error(exception);
                    }

                    logger
                        .Debug(logItem);
                }

                // Metrics need a status code, so a call that threw is logged but never counted or
                // timed.
                if (response != null)
                {
                    string metricsName = GetMetricsName(request);

                    metricsLog
                        .Count(_name, metricsName, request.Method, response.StatusCode);

                    metricsLog
                        .Time(_name, metricsName, request.Method, response.StatusCode, duration);
                }
            }

            return response;
        }

        /// <summary>
        /// Prefers "Controller.Action" from Web API routing, then "Name.Method" from a name set
        /// with SetRequestName, and otherwise just the method, for example "GET".
        /// </summary>
        private static string GetMetricsName(HttpRequestMessage request)
        {
            HttpActionDescriptor actionDescriptor = request.GetActionDescriptor();

            if (actionDescriptor?.ControllerDescriptor != null)
            {
                return
                    $"{actionDescriptor.ControllerDescriptor.ControllerName}.{actionDescriptor.ActionName}";
            }

            string name = request.GetRequestName();

            if (string.IsNullOrWhiteSpace(name))
            {
                return request.Method.ToString();
            }

            return $"{name}.{request.Method}";
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag is only set; there is nothing of this class's own to release, and base
            // disposal still disposes the inner handler.
            if (disposing && !_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
