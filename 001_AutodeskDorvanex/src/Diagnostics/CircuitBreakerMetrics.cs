/*
 * Composite format strings for circuit metric names. Placeholder {0} takes a prefix, so "api"
 * gives "api.circuit.success".
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    internal static class CircuitBreakerMetrics
    {
        public const string PrefixFormat = "{0}.circuit";

        public const string CircuitSuccessFormat = "{0}.circuit.success";
        public const string CircuitFailureFormat = "{0}.circuit.fail";
        public const string CircuitBreakFormat = "{0}.circuit.break";
        public const string CircuitHalfOpenFormat = "{0}.circuit.halfopen";
        public const string CircuitResetFormat = "{0}.circuit.reset";
        /// <summary>
        /// Needs a second argument for {1}, placed after "break.ex.". Formatting it with only one
        /// argument throws FormatException.
        /// </summary>
        public const string CircuitBreakExceptionFormat = "{0}.circuit.break.ex.{1}";
    }
}
