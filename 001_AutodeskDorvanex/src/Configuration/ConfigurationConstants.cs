/*
 * String keys for reading configuration. SectionGroupName gives the group name, the names ending
 * in Section are section names, and the rest are element or attribute names, several in singular
 * and plural pairs such as EndpointProperty and EndpointsProperty. Values are camel case except a
 * few hyphenated keys.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    /// The class is internal and its members are const, so the values are fixed at compile time,
    /// can serve where constants are required such as attribute arguments, and are usable only
    /// inside this assembly.
    /// </summary>
    internal static class ConfigurationConstants
    {
        public const string BucketProperty = "bucket";
        public const string CircuitBreakersProperty = "circuitBreakers";
        public const string CircuitBreakerProperty = "circuitBreaker";
        public const string CircuitBreakerSection = "circuitBreakerSettings";
        public const string ConstantsProperty = "constants";
        public const string ConstantProperty = "constant";
        public const string CredentialProperty = "credential";
        public const string CredentialsProperty = "credentials";
        public const string CredentialsSection = "credentialsSettings";
        /// <summary>
        /// This key uses hyphens rather than camel case, as do FailureThreshold,
        /// MaxConcurrentExecutions, MaxQueuedExecutions, MinimumThroughput and SamplingWindow. A
        /// lookup must match this spelling exactly.
        /// </summary>
        public const string DurationOfBreak = "duration-of-break";
        public const string EndpointProperty = "endpoint";
        public const string EndpointsProperty = "endpoints";
        public const string EndpointsSection = "endpointSettings";
        public const string FailureThreshold = "failure-threshold";
        public const string GeneralSection = "generalSettings";
        public const string HostProperty = "host";
        public const string KeyProperty = "key";
        public const string MaxConcurrentExecutions = "max-concurrent";
        public const string MaxQueuedExecutions = "max-queued";
        public const string MinimumThroughput = "minimum-throughput";
        public const string NameProperty = "name";
        public const string PathProperty = "path";
        public const string PathsProperty = "paths";
        public const string PathSection = "pathSettings";
        public const string PortProperty = "port";
        public const string RegionProperty = "region";
        public const string SamplingWindow = "sampling-window";
        public const string SchemeProperty = "scheme";
        public const string SecretProperty = "secret";
        public const string SectionGroupName = "dorvanex";
        public const string TypeProperty = "type";
        public const string UnitySection = "unity";
        public const string ValueProperty = "value";
    }
}
