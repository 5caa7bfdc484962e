// Stand-in for the maker's cloud client library (Autodesk.C4R.Client), which is not served: the
// client application, and the channel and version-item clients the cache service calls, built on
// part 002's WebServiceClient. They call the gateway REST routes of stubs/CloudService, signed by
// the "GatewaySigner" and "GatewayCredentials" the application registers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.C4R.Client.Channel.Model;
using Autodesk.C4R.Client.Forge;
using Autodesk.C4R.Client.Forge.Model;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;

namespace Autodesk.C4R.Client
{
    /// <summary>
    /// Holds the gateway endpoint, and one per region, from the properties it is registered with.
    /// </summary>
    public class C4RClientApplication : IApplication
    {
        public const string EndpointProperty = "c4r_endpoint";
        public const string MultiRegionEndpointsProperty = "c4r_multi_region_endpoints";

        public EndpointElement Endpoint { get; private set; }

        public IDictionary<string, EndpointElement> MultiRegionEndpoints { get; private set; }

        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            Endpoint = (EndpointElement)properties[EndpointProperty];
            MultiRegionEndpoints = (IDictionary<string, EndpointElement>)properties[MultiRegionEndpointsProperty];
        }

        /// <summary>
        /// A region's endpoint names its host and scheme; port and path are those of the main one.
        /// </summary>
        internal Uri GatewayUri(string region)
        {
            var host = region != null && MultiRegionEndpoints.TryGetValue(region, out var regional) ? regional : Endpoint;
            var port = Endpoint.Port > 0 ? ":" + Endpoint.Port : "";
            return new Uri($"{host.Scheme}://{host.Host}{port}{Endpoint.Path}");
        }
    }

    public interface IChannelClient
    {
        Task<GetChannelConfigurationResponse> GetChannelConfigurationAsync(GetChannelConfigurationRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<GetChannelResponse> GetChannelAsync(GetChannelRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }

    public static class ClientExecutionContextExtensions
    {
        public static IChannelClient GetChannelClient(this IExecutionContext context) => new ChannelClient(context, null);

        public static IForgeClient GetForgeClient(this IExecutionContext context, string region) => new ForgeClient(context, region);
    }

    /// <summary>
    /// A response of the gateway: its status and, on success, its JSON body.
    /// </summary>
    public class GatewayResponse : RestServiceResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;
    }

    internal class GatewayConfig : WebServiceClientConfig
    {
        private readonly Uri endpoint;

        public GatewayConfig(Uri endpoint) : base("gateway:" + endpoint)
        {
            this.endpoint = endpoint;
            RetryOptions = RetryOptions.DefaultExponential;
        }

        public override Uri GetEndpoint() => endpoint;
    }

    internal class GetMarshaller<T> : RestServiceRequestMarshaller<T> where T : RestServiceRequest
    {
        private readonly Func<T, string> path;
        private readonly Func<T, IDictionary<string, string>> query;

        public GetMarshaller(Func<T, string> path, Func<T, IDictionary<string, string>> query = null)
        {
            this.path = path;
            this.query = query;
        }

        public override async Task<IRequestMetadata> MarshalAsync(T input)
        {
            var metadata = await base.MarshalAsync(input).ConfigureAwait(false);
            metadata.Method = HttpMethod.Get;
            metadata.Path = path(input);
            foreach (var pair in query?.Invoke(input) ?? new Dictionary<string, string>())
            {
                metadata.Parameters[pair.Key] = new HashSet<string> { pair.Value };
            }
            return metadata;
        }
    }

    internal class JsonMarshaller<T> : RestServiceResponseMarshaller<T> where T : GatewayResponse
    {
        public override async Task<T> MarshalAsync(HttpResponseMessage input)
        {
            var output = await base.MarshalAsync(input).ConfigureAwait(false);
            output.StatusCode = input.StatusCode;
            return output;
        }

        protected override async Task MarshalAsync(T output, HttpResponseMessage input)
        {
            JsonConvert.PopulateObject(await input.Content.ReadAsStringAsync().ConfigureAwait(false), output, Formatters.JsonFormatter.SerializerSettings);
        }
    }

    /// <summary>
    /// A client of the gateway, signed by the registered gateway signer and credentials.
    /// </summary>
    public abstract class GatewayClient : WebServiceClient
    {
        private readonly IWebServiceRequestSigner signer;

        protected GatewayClient(IExecutionContext context, string region)
            : base(context, new GatewayConfig(context.Container.Resolve<C4RClientApplication>().GatewayUri(region)),
                  context.Container.Resolve<IWebServiceCredentials>("GatewayCredentials"), null)
        {
            signer = context.Container.Resolve<IWebServiceRequestSigner>("GatewaySigner");
        }

        protected Task<TResponse> GetAsync<TRequest, TResponse>(TRequest request, Func<TRequest, string> path, CancellationToken cancellationToken,
            Func<TRequest, IDictionary<string, string>> query = null)
            where TRequest : RestServiceRequest
            where TResponse : GatewayResponse
            => InvokeAsync(request, new GetMarshaller<TRequest>(path, query), new JsonMarshaller<TResponse>(), signer, cancellationToken);
    }

    internal class ChannelClient : GatewayClient, IChannelClient
    {
        public ChannelClient(IExecutionContext context, string region) : base(context, region)
        {
        }

        public Task<GetChannelConfigurationResponse> GetChannelConfigurationAsync(GetChannelConfigurationRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => GetAsync<GetChannelConfigurationRequest, GetChannelConfigurationResponse>(request, r => "channels/configuration", cancellationToken);

        public Task<GetChannelResponse> GetChannelAsync(GetChannelRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => GetAsync<GetChannelRequest, GetChannelResponse>(request, r => $"models/{r.ModelId}/channel", cancellationToken,
                r => new Dictionary<string, string> { { "skipChannelCreation", r.SkipChannelCreation ? "true" : "false" } });
    }
}

namespace Autodesk.C4R.Client.Channel.Model
{
    public class GetChannelConfigurationRequest : RestServiceRequest
    {
    }

    public class GetChannelConfigurationResponse : GatewayResponse
    {
        public string SubscribeKey { get; set; }
        public string CipherKey { get; set; }
        public int PresenceTimeout { get; set; }
        public int HeartbeatInterval { get; set; }
    }

    public class GetChannelRequest : RestServiceRequest
    {
        public Guid ModelId { get; set; }

        /// <summary>
        /// Only an existing channel is returned; none is created for the model.
        /// </summary>
        public bool SkipChannelCreation { get; set; }
    }

    public class GetChannelResponse : GatewayResponse
    {
        public string ChannelId { get; set; }
    }
}

namespace Autodesk.C4R.Client.Forge
{
    public interface IForgeClient
    {
        Task<GetVersionItemResponse> GetVersionItemAsync(GetVersionItemRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }

    internal class ForgeClient : GatewayClient, IForgeClient
    {
        public ForgeClient(IExecutionContext context, string region) : base(context, region)
        {
        }

        public Task<GetVersionItemResponse> GetVersionItemAsync(GetVersionItemRequest request, CancellationToken cancellationToken = default(CancellationToken))
            => GetAsync<GetVersionItemRequest, GetVersionItemResponse>(request, r => $"projects/{r.ProjectId}/versions/{r.VersionId}", cancellationToken);
    }
}

namespace Autodesk.C4R.Client.Forge.Model
{
    /// <summary>
    /// A resource name of the form "urn:...".
    /// </summary>
    [JsonConverter(typeof(UrnConverter))]
    public class Urn
    {
        private readonly string value;

        private Urn(string value)
        {
            this.value = value;
        }

        public static Urn FromString(string value) =>
            value != null && value.StartsWith("urn:", StringComparison.Ordinal) ? new Urn(value) : throw new FormatException("Not a URN: " + value);

        public override string ToString() => value;

        private class UrnConverter : JsonConverter<Urn>
        {
            public override Urn ReadJson(JsonReader reader, Type objectType, Urn existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                reader.Value == null ? null : FromString((string)reader.Value);

            public override void WriteJson(JsonWriter writer, Urn value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
        }
    }

    public class GetVersionItemRequest : RestServiceRequest
    {
        public string ProjectId { get; set; }
        public Urn VersionId { get; set; }
    }

    public class VersionItem
    {
        public Urn TipVersionUrn { get; set; }
    }

    public class GetVersionItemResponse : GatewayResponse
    {
        public VersionItem Item { get; set; }
    }
}
