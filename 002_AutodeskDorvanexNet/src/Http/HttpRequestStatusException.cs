using System;
using System.Net;
using System.Runtime.Serialization;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// An exception class that stores the HTTP status code of the response that caused the exception.
    /// </summary>
    public class HttpRequestStatusException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class.
        /// </summary>
        public HttpRequestStatusException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with
        /// the <see cref="HttpStatusCode"/> as the <see cref="Exception.Message"/>.
        /// </summary>
        /// <param name="statusCode"></param>
        public HttpRequestStatusException(HttpStatusCode statusCode) : base(statusCode.ToString())
        {
            // The message is the enum name, for example "NotFound" for 404.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with a specified exception <see cref="Exception.Message"/>.
        /// </summary>
        /// <param name="message">The exception message</param>
        public HttpRequestStatusException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with a specified exception <see cref="Exception.Message"/>.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="message">The exception message</param>
        public HttpRequestStatusException(HttpStatusCode statusCode, string message) : base($"{statusCode}: {message}")
        {
            // For example NotFound with "missing item" gives the message "NotFound: missing item".
            StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with a specified exception <see cref="Exception.Message"/>
        /// and an inner exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public HttpRequestStatusException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with a specified exception <see cref="Exception.Message"/>
        /// and an inner exception.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public HttpRequestStatusException(HttpStatusCode statusCode, string message, Exception innerException) : base($"{statusCode}: {message}", innerException)
        {
            // Constructors without a status code leave StatusCode at 0, which is not a defined
            // HttpStatusCode value.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class with serialized data.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HttpRequestStatusException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            StatusCode = (HttpStatusCode)info.GetInt32(nameof(StatusCode));
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(StatusCode), (int)StatusCode);
        }

        /// <summary>
        /// Gets or sets the <see cref="HttpStatusCode"/>.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
