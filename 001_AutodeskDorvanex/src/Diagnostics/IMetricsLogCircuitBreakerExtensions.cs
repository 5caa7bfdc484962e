namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Contains Extension methods to support <see cref="CircuitBreakerError"/> and <see cref="CircuitBreakerFacet"/> implementation on <see cref="IMetricsLog"/>.
    /// </summary>
	public static class IMetricsLogCircuitBreakerExtensions
    {
        /// <summary>
        /// Counts the named circuit outcome : success or fail.
        /// </summary>
        /// <param name="item">Parent <see cref="IMetricsLog"/>.</param>
        /// <param name="circuitName">Name of the circuit breaker.</param>
        /// <param name="success">Is the Circuit Success or Failed.</param>
        public static void CountCircuitOutcome(this IMetricsLog item, string circuitName, bool success)
            => item.Count(string.Format(success ? CircuitBreakerMetrics.CircuitSuccessFormat : CircuitBreakerMetrics.CircuitFailureFormat, circuitName), 1);

        /// <summary>
        /// Counts the named circuit half open outcome.
        /// </summary>
        /// <param name="item">Parent <see cref="IMetricsLog"/>.</param>
        /// <param name="circuitName">Name of the circuit breaker.</param>
        public static void CountCircuitHalfOpen(this IMetricsLog item, string circuitName)
            => item.Count(string.Format(CircuitBreakerMetrics.CircuitHalfOpenFormat, circuitName), 1);

        /// <summary>
        /// Counts the named circuit reset outcome.
        /// </summary>
        /// <param name="item">Parent <see cref="IMetricsLog"/>.</param>
        /// <param name="circuitName">Name of the circuit breaker.</param>
        public static void CountCircuitReset(this IMetricsLog item, string circuitName)
            => item.Count(string.Format(CircuitBreakerMetrics.CircuitResetFormat, circuitName), 1);

        /// <summary>
        /// Counts the jobs broken count for named circuit.
        /// </summary>
        /// <param name="item">Parent <see cref="IMetricsLog"/>.</param>
        /// <param name="circuitName">Name of the circuit breaker.</param>
        public static void CountCircuitBroken(this IMetricsLog item, string circuitName)
            => item.Count(string.Format(CircuitBreakerMetrics.CircuitBreakFormat, circuitName), 1);
        
        /// <summary>
        /// Counts the jobs broken count for named circuit and exception.
        /// </summary>
        /// <param name="item">Parent <see cref="IMetricsLog"/>.</param>
        /// <param name="circuitName">Name of the circuit breaker.</param>
        /// <param name="exceptionName">Name of the exception.</param>
        public static void CountCircuitBrokenException(this IMetricsLog item, string circuitName, string exceptionName)
            =>  item.Count(string.Format(CircuitBreakerMetrics.CircuitBreakExceptionFormat, circuitName, exceptionName), 1);

    }
}
