/*
 * Base for marshallers that turn a RestServiceRequest into request metadata. It copies each
 * metadata pair into the headers and attaches the request object itself. The formatter collection
 * is set up with the default JSON serializer settings for subclasses to use.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    public abstract class RestServiceRequestMarshaller<TRequest> : IMarshaller<TRequest, IRequestMetadata>
        where TRequest : RestServiceRequest
    {
        protected RestServiceRequestMarshaller()
        {
            Formatters = new MediaTypeFormatterCollection();
            // Applies the shared JSON settings once, so every subclass starts from the same
            // serializer configuration.
            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        [NotNull]
        public MediaTypeFormatterCollection Formatters { get; private set; }
        public virtual Task<IRequestMetadata> MarshalAsync([NotNull] TRequest input)
        {
            var result = new RequestMetadata();

            // Copy metadata
            foreach (var pair in input.Metadata.Data)
            {
                result.Headers.Add(pair.Key, pair.Value);
            }

            // Attach request object
            result.Request = input;

            // Completes synchronously; the cast is needed because Task of a derived type does not
            // convert to Task of the interface.
            return Task.FromResult(result as IRequestMetadata);
        }
    }
}
