/*
 * Log severities from Debug to Fatal, with values 0 through 4 in declared order.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
