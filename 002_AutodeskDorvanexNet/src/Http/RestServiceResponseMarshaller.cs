/*
 * Turns an HTTP response into a typed RestServiceResponse. On a failure status it tries to read a
 * JSON error body into response.Error, records the body on the execution context's log item and
 * calls the LogDiagnostics hook. It then returns without invoking the abstract body marshaller. On
 * success it creates the output and hands it to the abstract MarshalAsync overload, which
 * subclasses implement to read the body.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.Net.Http
{
    public abstract class RestServiceResponseMarshaller<TOutput> : IMarshaller<HttpResponseMessage, TOutput>
        where TOutput : RestServiceResponse
    {
        protected RestServiceResponseMarshaller()
        {
            Formatters = new MediaTypeFormatterCollection();

            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        [NotNull]
        public MediaTypeFormatterCollection Formatters { get; private set; }
        public virtual async Task<TOutput> MarshalAsync([NotNull] HttpResponseMessage input)
        {
            // Activator.CreateInstance needs TOutput to have a public parameterless constructor;
            // otherwise it throws at run time.
            TOutput response = Activator.CreateInstance<TOutput>();
            if (!input.IsSuccessStatusCode)
            {
                await SerializeErrorResponseAsync(input, response)
                    .ConfigureAwait(continueOnCapturedContext: false);
                // Exceptions from diagnostics are swallowed so that logging can never replace the
                // error response being returned.
                try
                {
                    // Log diagnostics as close to the wire as possible.
                    LogDiagnostics(input.RequestMessage?.GetExecutionContext(), input);
                }
                catch
                {
                }
                return response;
            }

            // Reached only for success status codes; subclasses fill the output from the body
            // here.
            await MarshalAsync(response, input)
                .ConfigureAwait(continueOnCapturedContext: false);
            return response;
        }

        protected virtual void LogDiagnostics(IExecutionContext context, HttpResponseMessage response)
        {
        }

        protected abstract Task MarshalAsync([NotNull] TOutput output, [NotNull] HttpResponseMessage input);

        protected virtual async Task SerializeErrorResponseAsync([NotNull] HttpResponseMessage input, [NotNull] TOutput response)
        {
            // Make sure there's an error.
            if (input.IsSuccessStatusCode)
            {
                // Guards direct calls from subclasses, which leave a successful response
                // untouched.
                return;
            }

            // Make sure content type is JSON, or text assumed to be JSON.
            var contentType = input?.Content?.Headers?.ContentType;
            if (contentType == null)
            {
                return;
            }
            // Exact, case-sensitive comparison, so other JSON media types such as ones with a
            // +json suffix are not parsed.
            if (contentType.MediaType != "application/json"
                && contentType.MediaType != "text/json"
                && contentType.MediaType != "text/plain")
            {
                return;
            }

            // Fetch response content.
            var content = await input.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (string.IsNullOrWhiteSpace(content))
            {
                // These early returns come before the try block, so no log item is written for an
                // empty or non-JSON body.
                return;
            }

            try
            {
                // Check JSON; if the response has any of these properties, it should be an ErrorResponse object as defined by the DORVANEX Backend.
                var obj = JObject.Parse(content);
                // Both properties are required and matched case-insensitively; any other JSON
                // leaves Error null, and the raw text is logged instead.
                if (obj.GetValue("requestId", StringComparison.OrdinalIgnoreCase) != null
                    && obj.GetValue("resource", StringComparison.OrdinalIgnoreCase) != null)
                {
                    response.Error = new ErrorResponse();

                    // Uses the formatter's serializer settings, so error parsing follows the same
                    // rules as normal responses.
                    JsonConvert.PopulateObject(content, response.Error, Formatters.JsonFormatter.SerializerSettings);
                }
            }
            catch
            {
            }
            finally
            {
                // Logs the parsed error object when there is one and the raw body otherwise,
                // including when parsing failed.
                var item = input.RequestMessage.GetExecutionContext()?.GetLogItem();
                if (item != null)
                {
                    if (response.Error != null)
                    {
                        item.SetHttpResponseContent(response.Error);
                    }
                    else
                    {
                        item.SetHttpResponseContent(content);
                    }
                }
            }
        }
    }
}
