/*
 * Holds an error body returned by a web service as an object that can be serialized to JSON and in
 * binary form, carrying a message, a code, a resource and a request id.
 */
using System;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    [JsonObject]
    [Serializable]
    public class ErrorResponse
    {
        public ErrorResponse() { }

        public ErrorResponse(string message) : this()
        {
            Message = message;
        }

        #region Properties
        public string Message { get; set; }
        public string Code { get; set; }
        public string Resource { get; set; }
        public string RequestId { get; set; }
        #endregion
    }
}
