/*
 * Public logger names for analytics, diagnostics and named logging, plus dotted property keys for
 * the log file, log path and metrics name settings.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public static class DiagnosticProperties
    {
        public const string AnalyticsLogFile = "analytics.LogFile";
        public const string AnalyticsLogger = "DorvanexAnalytics";
        public const string AnalyticsLogPath = "analytics.LogPath";

        public const string DiagnosticsLogger = "DorvanexDiagnostics";
        public const string LogFile = "diagnostics.LogFile";
        public const string LogPath = "diagnostics.LogPath";

        public const string MetricsName = "diagnostics.MetricsName";
        public const string NamedLogger = "DorvanexNamed";
    }
}
