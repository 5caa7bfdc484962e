using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// A storage request. Its metadata can carry per-request settings (see <see cref="MetadataTags"/>).
    /// </summary>
    public interface IRequest
    {
        /// <summary>
        /// Values are untyped, so each reader casts what it expects for a tag.
        /// </summary>
        IDictionary<string, object> Metadata { get; }
    }

    public interface IGetDataRequest : IRequest
    {
        Uri Uri { get; set; }
    }

    public interface IDeleteDataRequest : IRequest
    {
        Uri Uri { get; set; }
    }

    public interface IGetModelDataRequest : IRequest
    {
        Guid ProjectId { get; set; }
        Guid ModelId { get; set; }
        string Key { get; set; }
    }

    public interface IDeleteModelDataRequest : IRequest
    {
        Guid ProjectId { get; set; }
        Guid ModelId { get; set; }
        string Key { get; set; }
    }

    public interface IPutModelDataRequest : IRequest
    {
        Guid ProjectId { get; set; }
        Guid ModelId { get; set; }
        string Key { get; set; }
        string ContentType { get; set; }
    }

    /// <summary>
    /// Unlike IPutModelDataRequest, the key alone places the data, with no project or model.
    /// </summary>
    public interface IPutDataRequest : IRequest
    {
        string Key { get; set; }
        string ContentType { get; set; }
    }

    public interface IGetMultipleModelDataToFilesRequest : IRequest
    {
        Guid ProjectId { get; set; }
        Guid ModelId { get; set; }
        /// <summary>
        /// Pairs each stored key with a local file path.
        /// </summary>
        IDictionary<string, string> KeyPathMapping { get; set; }
    }

    public interface IGetMessageResultRequest : IRequest
    {
        string RequestId { get; set; }
        string KeyPath { get; set; }
    }

    public interface IPutMessageResultRequest : IRequest
    {
        string RequestId { get; set; }
        string KeyPath { get; set; }
        /// <summary>
        /// Json is the result itself; RequestId and KeyPath say where it is kept, as in
        /// IGetMessageResultRequest.
        /// </summary>
        string Json { get; set; }
    }
}
