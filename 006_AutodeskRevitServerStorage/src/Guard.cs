using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contract validation rule helper validator. Used for design-by-contract
    /// validation.
    /// </summary>
    [SuppressMessage("Microsoft.Design",
        "CA1062:Validate arguments of public methods",
        Justification = "Implementation code not for external public consumption.")]
    [SuppressMessage("Microsoft.Design",
        "CA1021:AvoidOutParameters",
        Justification = "Implementation code to support generic service layer.")]
    internal static class Guard
    {
        /// <summary>
        /// Validate state of <see cref="IGetDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IGetDataRequest request)
        {
            // The request itself is checked first, so reading Uri on the next line never
            // dereferences a null request.
            Guard.IsNull(request, "IGetDataRequest");
            Guard.IsNull(request.Uri, "IGetDataRequest.Uri");
        }

        /// <summary>
        /// Validate state of <see cref="IGetModelDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IGetModelDataRequest request)
        {
            Guard.IsNull(request, "IGetModelDataRequest");
            // A default-constructed request carries Guid.Empty for both IDs, so these checks catch
            // IDs that were never assigned.
            Guard.IsEmptyGuid(request.ProjectId, "IGetModelDataRequest.ProjectId");
            Guard.IsEmptyGuid(request.ModelId, "IGetModelDataRequest.ModelId");
            // Key must contain at least one non-whitespace character; null gives
            // ArgumentNullException and "" or "  " gives ArgumentException.
            Guard.IsNullOrWhiteSpace(request.Key, "IGetModelDataRequest.Key");
        }

        /// <summary>
        /// Validate state of <see cref="IGetMultipleModelDataToFilesRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IGetMultipleModelDataToFilesRequest request)
        {
            Guard.IsNull(request, "IGetMultipleModelDataToFilesRequest");
            Guard.IsEmptyGuid(request.ProjectId, "IGetMultipleModelDataToFilesRequest.ProjectId");
            Guard.IsEmptyGuid(request.ModelId, "IGetMultipleModelDataToFilesRequest.ModelId");
            // The null check must come before the empty check, because IsEmptyCollection reads
            // Count without checking for null.
            Guard.IsNull(request.KeyPathMapping, "IGetMultipleModelDataToFilesRequest.KeyPathMapping");
            // An empty mapping is rejected, so at least one key-to-path pair is required.
            // Duplicate keys cannot occur, since the mapping is a dictionary.
            Guard.IsEmptyCollection(request.KeyPathMapping, "IGetMultipleModelDataToFilesRequest.KeyPathMapping");
        }

        /// <summary>
        /// Validate state of <see cref="IGetMessageResultRequest"/> instance. 
        /// An <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IGetMessageResultRequest request)
        {
            Guard.IsNull(request, "IGetMessageResultRequest");
            // RequestId is a string here and must parse as a Guid. Null, empty or malformed text
            // all give ArgumentException, not ArgumentNullException.
            Guard.IsInvalidGuid(request.RequestId, "IGetMessageResultRequest.RequestId");
        }

        /// <summary>
        /// Validate state of <see cref="IPutDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IPutDataRequest request)
        {
            Guard.IsNull(request, "IPutDataRequest");
            // Here Key and ContentType are checked as text, and no IDs are involved.
            Guard.IsNullOrWhiteSpace(request.Key, "IPutDataRequest.Key");
            Guard.IsNullOrWhiteSpace(request.ContentType, "IPutDataRequest.ContentType");
        }

        /// <summary>
        /// Validate state of <see cref="IPutModelDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IPutModelDataRequest request)
        {
            Guard.IsNull(request, "IPutModelDataRequest");
            // Key and ContentType are checked before the IDs, so a request with several faults
            // reports the Key first.
            Guard.IsNullOrWhiteSpace(request.Key, "IPutModelDataRequest.Key");
            Guard.IsNullOrWhiteSpace(request.ContentType, "IPutModelDataRequest.ContentType");
            Guard.IsEmptyGuid(request.ProjectId, "IPutModelDataRequest.ProjectId");
            Guard.IsEmptyGuid(request.ModelId, "IPutModelDataRequest.ModelId");
        }

        /// <summary>
        /// Validate state of <see cref="IPutMessageResultRequest"/> instance.
        /// An <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance.</param>
        public static void InvalidRequest(IPutMessageResultRequest request)
        {
            Guard.IsNull(request, "IPutMessageResultRequest");
            // Only RequestId is checked for a put; KeyPath and Json are not validated.
            Guard.IsInvalidGuid(request.RequestId, "IPutMessageResultRequest.RequestId");
        }

        /// <summary>
        /// Validate state of <see cref="IDeleteDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance</param>
        public static void InvalidRequest(IDeleteDataRequest request)
        {
            Guard.IsNull(request, "IDeleteDataRequest");
            // Any non-null Uri passes this check, and its scheme is not validated here.
            Guard.IsNull(request.Uri, "IDeleteDataRequest.Uri");
        }

        /// <summary>
        /// Validate state of <see cref="IDeleteModelDataRequest"/> instance. An
        /// <see cref="ArgumentNullException"/> is thrown if the request is invalid.
        /// </summary>
        /// <param name="request">Request instance</param>
        public static void InvalidRequest(IDeleteModelDataRequest request)
        {
            Guard.IsNull(request, "IDeleteModelDataRequest");
            // Key is validated before the IDs, so when several fields are bad the exception names
            // the Key first.
            Guard.IsNullOrWhiteSpace(request.Key, "IDeleteModelDataRequest.Key");
            Guard.IsEmptyGuid(request.ProjectId, "IDeleteModelDataRequest.ProjectId");
            Guard.IsEmptyGuid(request.ModelId, "IDeleteModelDataRequest.ModelId");
        }

        /// <summary>
        /// Evaluate if value parameter can be parsed as a <see cref="Guid"/>. If not, 
        /// an <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="value">Guid string being validated.</param>
        /// <param name="argumentName">Name of argument being validated, if not null.</param>
        public static void IsInvalidGuid(string value, string argumentName)
        {
            // Guid.Parse throws ArgumentNullException for null and FormatException for bad text.
            // Catching every exception maps all of them to one ArgumentException that carries the
            // argument name.
            try
            {
                // The parsed value is discarded; only whether parsing succeeds matters. For
                // example, "262f81b9-c55a-4929-8cdb-3f3d4777bd7f" passes and "abc" fails.
                var _ = Guid.Parse(value);
            }
            catch (Exception)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Evaluate if value parameter is <see cref="Guid.Empty"/>. If it is, 
        /// an <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="value">Guid being validated.</param>
        /// <param name="argumentName">Name of argument being validated, if not null.</param>
        public static void IsEmptyGuid(Guid value, string argumentName)
        {
            // Only the all-zero Guid is rejected; every other value is accepted.
            if (value == Guid.Empty)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Evaluate if collection parameter is empty. If it is, an
        /// <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <typeparam name="T">Collection element type.</typeparam>
        /// <param name="collection">Collection being validated.</param>
        /// <param name="argumentName">Name of argument being validated.</param>
        [SuppressMessage("Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "ICollection<T> has non-nullable semantics.")]
        public static void IsEmptyCollection<T>(ICollection<T> collection, string argumentName)
        {
            // A null collection gives NullReferenceException here, so callers must run IsNull
            // first.
            if (collection.Count == 0)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Evaluate if value parameter is null. If it is, an
        /// <see cref="ArgumentNullException"/> is thrown.
        /// </summary>
        /// <param name="value">Instance being validated.</param>
        /// <param name="argumentName">Name of argument being validated.</param>
        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Evaluate if string parameter is null or blank. If it is, an
        /// <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="value">String being validated.</param>
        /// <param name="argumentName">Name of argument being validated, if not null.</param>
        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            // Null is reported as ArgumentNullException first, so null and blank strings produce
            // different exception types.
            Guard.IsNull(value, argumentName);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        /// Evaluate if actual type is assignable to type parameter. If not, an
        /// <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="expected">Type used for assignment comparison</param>
        /// <param name="actual">Type being compared for assignment.</param>
        public static void IsType(Type expected, Type actual)
        {
            Guard.IsNull(expected, "expected");
            Guard.IsNull(actual, "actual");
            // IsAssignableFrom accepts the expected type itself and any type that implements or
            // derives from it.
            if (!expected.IsAssignableFrom(actual))
            {
                throw new ArgumentException(string.Format("{0} is not a valid {1}",
                    actual.FullName, expected.FullName));
            }
        }

        /// <summary>
        /// Evaluate if scheme is supported. If not, an
        /// <see cref="ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="scheme">Scheme to validate</param>
        /// <param name="supportedSchemes">Supported scheme parameters</param>
        public static void IsSupportedScheme(string scheme, string[] supportedSchemes)
        {
            // The comparison is exact and case-sensitive, so "S3" and "s3" count as different
            // schemes. A null supportedSchemes array throws before any comparison.
            if (!supportedSchemes.Contains(scheme))
            {
                throw new ArgumentException(string.Format("Scheme: {0} not supported.",
                    scheme));
            }
        }
    }
}
