/*
 * Stores and reads model data, message results and plain files in an S3 bucket or an S3-compatible
 * endpoint. It works either through the AWS SDK's TransferUtility or, for requests that carry a
 * full Uri, through plain HTTP on one shared HttpClient. Each SDK call builds a fresh client from
 * the request's metadata, falling back to the configured credentials, region and bucket, and
 * builds object keys from configured format strings. Uploads hash their content and store the MD5
 * as object metadata; the HTTP file download reads it back from a response header and compares it
 * with the hash of the written file, retrying on a mismatch. Bulk downloads run in parallel
 * batches whose width halves on connection resets and doubles again after a run of clean batches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;

using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using Autodesk.RevitServer.Storage.Configuration;

using Microsoft.Practices.TransientFaultHandling;
using RetryPolicy = Microsoft.Practices.TransientFaultHandling.RetryPolicy;
using HttpClientFactory = System.Net.Http.HttpClientFactory;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Provides a mechanism for storing data in an S3 bucket.
    /// </summary>
    public class S3DataStorage : IDataStorage
    {
        /// <summary>
        /// Logger shared by every instance and call; assigned in the static constructor before the
        /// HTTP client, whose diagnostic handler also writes to it.
        /// </summary>
        private static readonly ILog Log;
        /// <summary>
        /// Credentials built from configuration by GetCredentialsFromConfig and kept for the rest
        /// of the process after the first successful build; a request carrying temporary
        /// credentials in its metadata bypasses them.
        /// </summary>
        private static AWSCredentials _credentials;
        /// <summary>
        /// Starting batch width for GetMultipleFilesAysnc; the static constructor replaces the 32
        /// when the configured InitParallelNum is nonzero.
        /// </summary>
        private static readonly int InitialDownloadThreadsNum = 32;      // default value
        /// <summary>
        /// Doubling of the batch width happens only while the width is below this value, so the
        /// width can pass it once: with a ceiling of 128 and a configured start of 96, one doubling
        /// gives 192, while from 32 the widths go 64 and then 128 and stop.
        /// </summary>
        private static readonly int MaxDownloadThreadsNum = 128;         // default value

        /// <summary>
        /// Checked by Guard.IsSupportedScheme in the three Uri-based methods and exposed through
        /// SupportedSchemes, so only http and https addresses are accepted there.
        /// </summary>
        private static readonly string[] _supportedSchemes = new[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps };

        /// <summary>
        /// Built once per instance in the constructor and handed to every TransferUtility this
        /// instance creates, so upload concurrency and the part-upload threshold come from
        /// configuration as it was at construction time.
        /// </summary>
        private readonly TransferUtilityConfig _transferConfig;
        /// <summary>
        /// One client for every instance; the Uri-based GET and DELETE calls all go through it,
        /// while CheckIfMD5ExistsInS3 makes its own client for the HEAD request.
        /// </summary>
        private static readonly HttpClient _client;

        /// <summary>
        /// Name of the user metadata header holding the base64 MD5 of an object; ApplyMD5Hash adds
        /// it to uploads and ExtractMD5 reads it from GET and HEAD responses, which links the
        /// upload hash to the download check.
        /// </summary>
        private const string Md5Metadata = "x-amz-meta-md5";
        /// <summary>
        /// Response header read only so that log lines for a download can be matched with the edge
        /// request that served it.
        /// </summary>
        private const string CloudfrontId = "X-Amz-Cf-Id";

        /// <summary>
        /// Runs once, before the first use of the type; if reading configuration throws here, the
        /// type fails to initialize and every later use of S3DataStorage fails with a
        /// TypeInitializationException.
        /// </summary>
        static S3DataStorage()
        {
            // Modify thread numbers at initialization if set in config.
            if (StorageConfiguration.Section.S3.Download.InitParallelNum != 0)
            {
                // A configured zero means "not set", so the default of 32 stays; the same rule
                // applies to the ceiling below.
                InitialDownloadThreadsNum = StorageConfiguration.Section.S3.Download.InitParallelNum;
            }

            if (StorageConfiguration.Section.S3.Download.MaxParallelNum != 0)
            {
                MaxDownloadThreadsNum = StorageConfiguration.Section.S3.Download.MaxParallelNum;
            }

            // Initialize diagnostics and http client.
            Log = Autodesk.Dorvanex.ApplicationServices.Context.GetLogger("S3DataStorage");

            // Log is assigned first because the diagnostic handler receives it here; created in
            // the other order, the handler would get a null logger.
            _client = HttpClientFactory.Create(
                                new HttpClientHandler(),
                                new HttpDiagnosticHandler("S3DataStorage", Log));
        }

        /// <summary>
        /// Initializes a new instance of the S3DataStorage class.
        /// </summary>
        public S3DataStorage()
        {
            // Read per instance, so an instance made after a configuration change picks up the new
            // upload settings while older instances keep theirs.
            _transferConfig = CreateTransferUtilityConfig();
        }

        /// <summary>
        /// Gets the name of this storage provider.
        /// </summary>
        public string Name
        {
            get { return "S3"; }
        }

        /// <summary>
        /// Attempts to retrieve runtime configuration values.
        /// </summary>
        /// <param name="tag">The configuration value to attempt to retrieve.</param>
        /// <param name="value">Receives the value of the configuration value.</param>
        /// <returns>True if the configuration value is supported by this service provider and has a value.</returns>
        public bool TryGetConfigurationValue(string tag, out object value)
        {
            Guard.IsNullOrWhiteSpace(tag, "tag");

            // Only the bucket and region tags are answered, and always from configuration, never
            // from request metadata; any other tag returns false with value left null.
            value = null;
            if (tag == MetadataTags.DataLocation)
            {
                value = StorageConfiguration.Section.S3.Region.BucketName;
                return true;
            }
            if (tag == MetadataTags.Region)
            {
                value = StorageConfiguration.Section.S3.Region.SystemName;
                return true;
            }
            return false;
        }

        public string CreateKey(Guid projectId, Guid modelId, string key)
        {
            // The configured format receives the project id as placeholder 0, the model id as 1
            // and the caller's key as 2; invariant culture keeps the result the same on every
            // machine locale.
            return string.Format(CultureInfo.InvariantCulture, StorageConfiguration.Section.KeyPath.ModelDataFormat, projectId, modelId, key);
        }

        public string CreatePath(Guid projectId, Guid modelId)
        {
            // Same configured scheme as CreateKey without the key: the format gets only the
            // project id as 0 and the model id as 1.
            return string.Format(CultureInfo.InvariantCulture, StorageConfiguration.Section.KeyPath.PathFormat, projectId, modelId);
        }

        public string CreateMessageKey(string keyPath)
        {
            // Joins the configured root and the caller's path with a slash, then turns every
            // backslash into a slash; for example a root "results" and a path "a\b.json" become
            // "results/a/b.json".
            return string.Join("/", StorageConfiguration.Section.S3.MessageStore.Root, keyPath).Replace("\\", "/");
        }

        #region GetFileAsync
        /// <summary>
        /// Initiates the download of a file from S3 data store.
        /// </summary>
        /// <param name="request">Information about the file to get from the store.</param>
        /// <param name="filePath">Path of the file to write the download contents.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task GetFileAsync(IGetModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, "filePath");

            using IAmazonS3 s3Client = CreateS3Client(request);
            // Bucket from the request's metadata when present, otherwise from configuration; the
            // client above follows the same override rule for credentials and region.
            string bucket = GetBucketName(request);
            using var transfer = new TransferUtility(s3Client, _transferConfig);

            var key = CreateKey(request.ProjectId, request.ModelId, request.Key);
            Log.DebugFormat("GetFileAsync (AWSSDK): using AWS SDK.  File: {0}, Bucket: {1}, Key: {2}.", filePath, bucket, key);
            // The SDK writes the object to filePath; the client and transfer utility are disposed
            // when the method leaves, whether the await completes or throws. Unlike the Uri-based
            // overload there is no MD5 or length check here.
            await transfer.DownloadAsync(filePath, bucket, key, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiate the download of multiple files from Amazon S3 data store
        /// </summary>
        /// <param name="request">Information about where to get the files from in S3</param>
        /// <returns>The task representing the asynchronous operation</returns>
        public async Task GetMultipleFilesAysnc(IGetMultipleModelDataToFilesRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            // Declared outside the outer loop, so a width reduced during one outer attempt carries
            // into the next instead of resetting to the configured start.
            var maxDownloadThreadNum = InitialDownloadThreadsNum; // no perf test for this value
            // Counts down the outer attempts; the loop runs at most three times.
            int retriedTimes = 3;

            // At most three outer attempts, each with a new client and transfer utility. Only web
            // errors lead to another attempt; the last attempt's error reaches the caller.
            while (retriedTimes-- > 0)
            {
                try
                {
                    // Each outer attempt gets its own client and transfer utility, disposed when
                    // the attempt ends, successful or not.
                    using (var s3Client = CreateS3Client(request))
                    {
                        var bucket = GetBucketName(request);
                        Log.DebugFormat("GetMultipleFilesAsync (AWSSDK): Count: {0}, Bucket: {1}", request.KeyPathMapping.Count, bucket);

                        using (var transfer = new TransferUtility(s3Client, _transferConfig))
                        {
                            // Limit no of files downloaded at a time to maxDownloadThreadNum
                            await Task.Run(() =>
                            {
                                int retried = 0;
                                // A fresh copy of the whole mapping per outer attempt, so files
                                // already finished in a failed attempt are downloaded again; an
                                // entry leaves the copy only after its download returns without
                                // error.
                                var allToDownload = new ConcurrentDictionary<string, string>(request.KeyPathMapping);
                                // Runs batches until every entry has been removed; only an
                                // exception that escapes the catch below ends it early.
                                while (allToDownload.Count > 0)
                                {
                                    try
                                    {
                                        // download one batch
                                        ParallelOptions po = new ParallelOptions() { CancellationToken = cancellationToken, MaxDegreeOfParallelism = maxDownloadThreadNum };
                                        // Take picks up to the current width of remaining entries;
                                        // a file whose download failed stays in the dictionary and
                                        // is picked again by a later batch.
                                        Parallel.ForEach(
                                            allToDownload.Take(maxDownloadThreadNum),
                                            po,
                                            entry =>
                                            {
                                                po.CancellationToken.ThrowIfCancellationRequested();

                                                var key = CreateKey(request.ProjectId, request.ModelId, entry.Key);
                                                // Synchronous download on a parallel worker; the
                                                // outer Task.Run keeps this blocking work off the
                                                // caller's thread.
                                                transfer.Download(entry.Value, bucket, key);
                                                string _;
                                                allToDownload.TryRemove(entry.Key, out _);
                                            });
                                        // Counts clean batches since the last error or doubling;
                                        // it drives the width increase below.
                                        retried++;
                                    }
                                    catch (AggregateException e)
                                    {
                                        // Any error resets the clean-batch count, so four new
                                        // clean batches are needed before the width can grow
                                        // again.
                                        retried = 0;
                                        // Handle calls this for each inner error; when any call
                                        // returns false, Handle throws a new AggregateException
                                        // with just those errors, which leaves this catch before
                                        // the halving. So only batches whose every error is a
                                        // connection reset, bare or wrapped in an IOException, are
                                        // retried here.
                                        e.Handle(x =>
                                        {
                                            bool handled = false;
                                            if (x is IOException && x.InnerException is SocketException)
                                            {
                                                var socketException = x.InnerException as SocketException;
                                                if (socketException.SocketErrorCode == SocketError.ConnectionReset)
                                                {
                                                    handled = true;
                                                }
                                            }
                                            else if (x is SocketException)
                                            {
                                                var socketException = x as SocketException;
                                                if (socketException.SocketErrorCode == SocketError.ConnectionReset)
                                                {
                                                    handled = true;
                                                }
                                            }

                                            string logMessage = string.Format("GetMultipleFilesAsync ({3} concurrent downloads), {0} files of model {1}, error {2}", request.KeyPathMapping.Count, request.ModelId, handled ? "handled" : "unhandled", maxDownloadThreadNum);
                                            Log.Error(logMessage, x);
                                            return handled;
                                        });

                                        // Halves the width after a batch failed only with
                                        // connection resets; from 32 the widths go 16, 8, 4, 2, 1,
                                        // and a sixth such failure reaches 0 and rethrows the
                                        // original AggregateException.
                                        maxDownloadThreadNum = maxDownloadThreadNum / 2;
                                        if (maxDownloadThreadNum == 0)
                                        {
                                            throw;
                                        }
                                    }

                                    // After more than three clean batches in a row the width
                                    // doubles if it is still below the ceiling; for example from
                                    // 16, the fourth clean batch raises it to 32 and restarts the
                                    // count.
                                    if (retried > 3 && maxDownloadThreadNum < MaxDownloadThreadsNum)
                                    {
                                        maxDownloadThreadNum = maxDownloadThreadNum * 2;
                                        retried = 0;
                                    }
                                }
                            }).ConfigureAwait(false);
                        }
                    }
                    // Reached only when every file in the mapping has been downloaded in this
                    // attempt.
                    break; // success, so quit retrying
                }
                catch (AggregateException e) when (retriedTimes > 0)
                {
                    // Errors reaching here come from the awaited Task.Run; this catch applies only
                    // while attempts remain. If every inner error is a WebException, the loop
                    // starts a new attempt; any other error makes Handle throw, which ends the
                    // method. A bare WebException is caught by the empty catch below and also
                    // leads to a new attempt.
                    e.Handle(x =>
                    {
                        bool handled = x is WebException;
                        string logMessage = string.Format("GetMultipleFilesAsync (retry loop), {0} files of model {1}, error {2}", request.KeyPathMapping.Count, request.ModelId, handled ? "handled" : "unhandled");
                        Log.Error(logMessage, x);
                        return handled;
                    });
                }
                catch (WebException) when (retriedTimes > 0)
                {
                }
            }
        }

        /// <summary>
        /// Initiates the download of a file from an Uri.
        /// </summary>
        /// <param name="request">Information about the file to get from the store.</param>
        /// <param name="filePath">The path where the file should be written to.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task GetFileAsync(IGetDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);
            Guard.IsNullOrWhiteSpace(filePath, "filePath");

            // Correlation id ties together all log lines of this one download, across retries.
            var correlationId = Guid.NewGuid();
            // Stays empty until a response arrives, so error logs before then show a blank value.
            string cfId = "";
            // response holds the final result of the retry policy and is used to pick the status
            // code in the error path; attemptResponse tracks the latest attempt so it can be
            // disposed in the finally block.
            HttpResponseMessage response = null;
            HttpResponseMessage attemptResponse = null;
            try
            {
                var options = RetryOptions.DefaultExponential;
                // Backoff values come from the shared default options; the error detection
                // strategy decides which thrown exceptions cause another attempt, and any other
                // exception leaves the policy at once.
                var retryStrategy = new ExponentialBackoff(null, options.RetryCount, options.MinBackoff, options.MaxBackoff, options.Backoff, options.FirstFastRetry);
                var retry = new RetryPolicy(RetryPolicy.DefaultExponential.ErrorDetectionStrategy, retryStrategy);
                // Hash of the previous attempt's file when it did not match the remote MD5; kept
                // across attempts to tell a stable wrong object from a changing download.
                byte[] lastMD5 = null;

                response = await retry.ExecuteAsync(async () =>
                    {
                        Log.DebugFormat("GetFileAsync (HTTP): Correlation Id = {0}, Starting download from Uri {1} to File {2}", correlationId, request.Uri, filePath);
                        // The response of the attempt before is released; the last one is
                        // released when the download ends.
                        attemptResponse?.Dispose();
                        // Headers-only completion lets the body be streamed straight into the file
                        // instead of being buffered in memory first.
                        var responseInternal = await _client.GetWithRetryAsync(request.Uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                        attemptResponse = responseInternal;
                        cfId = ExtractCFID(responseInternal);
                        Log.DebugFormat("GetFileAsync (HTTP): Correlation Id = {0}, Uri = {1}, Status code on HEADER retrieval = {2} (Success = 200-299), CFID = {3}",
                            correlationId, request.Uri, responseInternal.StatusCode, cfId);
                        // A non-success status returns from the attempt without writing anything;
                        // EnsureSuccessStatusCode after the policy turns it into an error.
                        if (responseInternal.IsSuccessStatusCode)
                        {
                            // If there is no MD5 in the headers, give us another opportunity to fetch S3 object headers
                            byte[] remoteMD5 = ExtractMD5(responseInternal);
                            // No MD5 header on this response; a HEAD request checks whether the
                            // object does carry one before falling back to a length check.
                            if (remoteMD5 == null)
                            {
                                // CheckIfMD5ExistsInS3 throws on a non-success HEAD status, which
                                // ends this attempt like any other error.
                                if (await CheckIfMD5ExistsInS3(request.Uri).ConfigureAwait(false))
                                {
                                    // If the Headers have MD5 (because we make a retrieval via SDK after the fact),
                                    // Then we must trigger a retry loop to re-fetch our file with supplied headers
                                    throw new AmazonS3Exception("MD5 exists in S3 but wasn't sent to us, should trigger retry");
                                }
                                Log.InfoFormat("GetFileAsync (HTTP): Correlation Id = {0}, No remote MD5 supplied.  Will compare content-length header on download.", correlationId);
                            }

                            Log.DebugFormat("GetFileAsync (HTTP): CorrelationId = {0}, Downloading to {1}", correlationId, filePath);
                            // Creates the target folder if missing; File.Create then overwrites
                            // any existing file, so a retry starts from an empty file.
                            var fi = new FileInfo(filePath);
                            Directory.CreateDirectory(fi.DirectoryName);
                            using (FileStream fs = File.Create(filePath))
                            {
                                await responseInternal.Content.CopyToAsync(fs).ConfigureAwait(false);
                            }

                            if (remoteMD5 != null)
                            {
                                // Hashes the file as written to disk, so the check covers the
                                // whole transfer path, not just the bytes received.
                                byte[] cachedMD5 = ComputeFileMD5(filePath);
                                if (!(Enumerable.SequenceEqual(cachedMD5, remoteMD5)))
                                {
                                    // Two mismatched attempts with the same local hash point to a
                                    // stored object that differs from its recorded MD5: remote X,
                                    // first download A, second download A gives a 500 error, while
                                    // a second download B is stored as the new last hash and
                                    // triggers another attempt.
                                    if (lastMD5 != null && Enumerable.SequenceEqual(cachedMD5, lastMD5) )
                                    {
                                        Log.WarnFormat("GetFileAsync (HTTP): CorrelationId = {0}, The file may not have been uploaded properly, the MD5 hash was calculated twice and yielded the same value which did not match the remote MD5.", correlationId);
                                        throw new HttpRequestStatusException(HttpStatusCode.InternalServerError);
                                    }

                                    lastMD5 = cachedMD5;

                                    throw new AmazonS3Exception("MD5 doesn't match repeatedly. Content is different every time.");
                                }
                            }
                            else
                            {
                                // Without an MD5 the file size must equal the Content-Length
                                // header; a missing header also fails this check.
                                var info = new FileInfo(filePath);
                                if (!ValidateContentLength(responseInternal, info.Length))
                                {
                                    throw new AmazonS3Exception("Content length does not match file size");
                                }
                            }
                        }
                        // Success and non-success responses are both returned; only hash or length
                        // failures and transport errors throw inside the attempt.
                        return responseInternal;
                    }, cancellationToken).ConfigureAwait(false);

                // Cancellation is checked again after the policy returns, before the status is
                // judged.
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException exception)
            {
                // HttpRequestException here comes either from the transport or from
                // EnsureSuccessStatusCode on the final response.
                string logMessage = string.Format("GetFileAsync (HTTP): CorrelationId = {0}, CFID = {1}, HTTP Request Exception Error encountered.", correlationId, cfId);
                Log.Error(logMessage, exception);
                // No response at all means a transport failure, which is rethrown as it is.
                if (response == null)
                {
                    throw;
                }

                // A response exists, so its status code is passed on to the caller as a status
                // exception; this path does not delete the target file.
                throw new HttpRequestStatusException(response.StatusCode);
            }
            catch (Exception exception)
            {
                // Every other failure, including a hash or length mismatch that outlived the
                // retries and cancellation, removes the partly or wrongly written file before
                // rethrowing.
                string logMessage = string.Format("GetFileAsync (HTTP): CorrelationId = {0}, CFID = {1}, Download Unsuccessful, deleting target file.", correlationId, cfId);
                Log.Warn(logMessage, exception);

                // A failed delete is logged only, so the original error still reaches the caller.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {
                    Log.Warn(string.Format("GetFileAsync (HTTP): CorrelationId = {0}, CFID = {1}, Download unsuccesful, deleting target file unsuccessful", correlationId, cfId));
                }

                throw;
            }
            finally
            {
                // Disposes the last response, which on success is the same object as response;
                // earlier ones were disposed at the start of each new attempt.
                attemptResponse?.Dispose();
            }
        }

        /// <summary>
        /// Sends a HEAD request to the same Uri and reports whether the MD5 metadata header comes
        /// back. GetFileAsync uses it when the GET response lacked the header, to decide between
        /// another attempt and the content-length check.
        /// </summary>
        private async Task<bool> CheckIfMD5ExistsInS3(Uri uri)
        {
            // A new client per call, disposed with its handler at the end; the shared client is
            // not used for this request.
            using (var client = new HttpClient(new HttpDiagnosticHandler("S3DataStorage.CheckIfMD5ExistsInS3", Log)))
            using (var response = await client.SendWithRetryAsync(() =>
                {
                    // A factory is passed because an HttpRequestMessage cannot be sent twice, so
                    // each retry needs a new message.
                    return new HttpRequestMessage
                    {
                        Method = HttpMethod.Head,
                        RequestUri = uri
                    };
                }, default(CancellationToken)).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    return ExtractMD5(response) != null;
                }
                // A non-success HEAD status throws instead of returning false, so the caller
                // cannot mistake a missing object for a missing header.
                throw new HttpRequestStatusException(response.StatusCode);
            }
        }

        /// <summary>
        /// Reads the whole file from the start and returns its 16-byte MD5, the form that
        /// ExtractMD5 returns after decoding the header.
        /// </summary>
        private static byte[] ComputeFileMD5(string filePath)
        {
            using (var md5Hash = System.Security.Cryptography.MD5.Create())
            {
                // Open the file to read from.
                using (FileStream fs = File.OpenRead(filePath))
                {
                    return md5Hash.ComputeHash(fs);
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets a <see href="System.IO.Stream" /> instance containing the contents of an object in an S3 bucket.
        /// </summary>
        /// <param name="request">The request to get the S3 stream.</param>
        /// <returns>The task that represents this operation.</returns>
        public async Task<Stream> GetStreamAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            // Neither the client nor the transfer utility is disposed here; the returned stream is
            // the caller's to read and dispose.
            var transfer = new TransferUtility(CreateS3Client(request), _transferConfig);

            string bucket = GetBucketName(request);
            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

            Log.DebugFormat("GetStreamAsync (AWSSDK): ProjectId = {0}, ModelId = {1}, Key = {2}, Bucket = {3}", request.ProjectId, request.ModelId, request.Key, bucket);
            // Opens the object for reading without a hash or length check.
            return await transfer.OpenStreamAsync(bucket, key, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously initiates the download of a file from an Uri.
        /// </summary>
        /// <param name="request">Information about the file to get from the store.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task<Stream> GetStreamAsync(IGetDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            var correlationId = Guid.NewGuid();
            Log.DebugFormat("GetStreamAsync (AWSSDK) CorrelationId = {0}: Uri = {1}", correlationId, request.Uri);
            try
            {
                Log.DebugFormat("GetStreamAsync (AWSSDK) CorrelationId = {0}: Attempting to get headers", correlationId);
                // Headers-only completion, so the body is read later through the returned stream.
                var response = await _client.GetWithRetryAsync(request.Uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                Log.DebugFormat("GetStreamAsync (AWSSDK) CorrelationId = {0}: Header-get status code = {1}", correlationId, response.StatusCode);
                // Checked after the headers arrive, so a cancel that comes during the request is
                // still honoured.
                cancellationToken.ThrowIfCancellationRequested();
                // A failed response is released before the status throws; its body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                }
                // Throws for a non-success status; that HttpRequestException is handled by the
                // catch below.
                response.EnsureSuccessStatusCode();
                Log.DebugFormat("GetStreamAsync (AWSSDK) CorrelationId = {0}: Downloading content", correlationId);
                // The response is not disposed here; the caller owns the returned content stream.
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException exception)
            {
                string logMessage = string.Format("GetStreamASync (AWSSDK) CorrelationId = {0}, MD5 digest does not agree on download after many retries.  Please investigate possible network error", correlationId);
                Log.Error(logMessage, exception);
                // Every HttpRequestException, transport failure or bad status, becomes a
                // BadGateway status exception with the fixed text shown; other exceptions pass
                // through unchanged.
                throw new HttpRequestStatusException(HttpStatusCode.BadGateway, "MD5 digest does not agree on download after many retries.  Please investigate possible network error");
            }
        }

        /// <summary>
        /// Gets a JSON Stream from S3
        /// </summary>
        /// <param name="request">The request to get the S3 stream</param>
        /// <returns>Task operation with Json blob as a string</returns>
        public async Task<string> GetMessageResultAsync(IGetMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            var correlationId = Guid.NewGuid();
            Log.DebugFormat("GetMessageResultAsync (CorrelationId = {0}): KeyPath = {1}, RequestId = {2}", correlationId, request.KeyPath, request.RequestId);

            // The object is read as text line by line into this builder.
            StringBuilder result = new StringBuilder();
            try
            {
                // The client is left undisposed; only the transfer utility and the stream are
                // disposed by the using blocks.
                var client = CreateS3Client(request);
                using (var transfer = new TransferUtility(client, _transferConfig))
                {
                    string bucket = GetBucketName(request);
                    string key = CreateMessageKey(request.KeyPath);
                    Log.DebugFormat("GetMessageResultAsync (CorrelationId = {0}): Retrieving stream from S3 Bucket = {1}, Key = {2}", correlationId, bucket, key);

                    using (var stream = await transfer.OpenStreamAsync(bucket, key, cancellationToken).ConfigureAwait(false))
                    using (var sr = new StreamReader(stream))
                    {
                        string line;
                        // AppendLine adds the platform newline after each line, so line endings
                        // are normalized and a final newline appears even if the object had none;
                        // an empty object gives an empty string.
                        while ((line = sr.ReadLine()) != null)
                        {
                            result.AppendLine(line);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string logMessage = string.Format("GetMessageResultAsync (CorrelationId = {0}): ", correlationId);
                Log.Error(logMessage, e);
                // Every failure, including a missing object or cancellation, reaches the caller as
                // the same 500 status exception; the cause is only in the log.
                throw new HttpRequestStatusException(HttpStatusCode.InternalServerError, "An error occured retrieving message result from S3.");
            }

            // Returned only when the whole object was read without error.
            return result.ToString();
        }

        #region PutFileAsync
        /// <summary>
        /// Initiates the upload of a file to S3 data storage.
        /// </summary>
        /// <param name="request">Information about the file to put in storage.</param>
        /// <param name="filePath">Path of the file to write the download contents.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task PutFileAsync(IPutModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            var key = CreateKey(request.ProjectId, request.ModelId, request.Key);
            // Wraps the model request into a plain data request: the request's Metadata is carried
            // over and the key becomes the full key built by CreateKey.
            var putDataRequest = new PutDataRequest(request.Metadata)
            {
                Key = key,
                ContentType = request.ContentType
            };

            // Continues in the IPutDataRequest overload, which checks the path and passes it to
            // PutDataAsync.
            await PutFileAsync(putDataRequest, filePath, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates the upload of a file to S3 data storage.
        /// </summary>
        /// <param name="request">Information about the file to put in storage.</param>
        /// <param name="filePath">Path of the file to write the download contents.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task PutFileAsync(IPutDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, "filePath");

            // File upload: no stream is passed, so PutDataAsync and ApplyMD5Hash take the file
            // path.
            await PutDataAsync(request, null, filePath, cancellationToken).ConfigureAwait(false);
        }
        #endregion

        #region PutStreamAsync
        /// <summary>
        /// Initiates the upload of a file to S3 data storage.
        /// </summary>
        /// <param name="request">Information about the file to put in storage.</param>
        /// <param name="stream">The stream containing data to be uploaded.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task PutStreamAsync(IPutModelDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            var key = CreateKey(request.ProjectId, request.ModelId, request.Key);
            // Same wrapping as the file case; the stream itself is passed on untouched.
            var putDataRequest = new PutDataRequest(request.Metadata)
            {
                Key = key,
                ContentType = request.ContentType
            };

            await PutStreamAsync(putDataRequest, stream, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates the upload of a file to S3 data storage.
        /// </summary>
        /// <param name="request">Information about the stream to put in storage.</param>
        /// <param name="stream">The stream containing data to be uploaded.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task PutStreamAsync(IPutDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            // A null stream fails here, before any client is created.
            Guard.IsNull(stream, "stream");

            // Stream upload: no file path is passed, so ApplyMD5Hash hashes the stream.
            await PutDataAsync(request, stream, null, cancellationToken).ConfigureAwait(false);
        }
        #endregion


        /// <summary>
        /// Initiates the upload of a JSON Stream to S3
        /// </summary>
        /// <param name="request">Information about the file to put in storage.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task PutMessageResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            // Thin check-then-delegate; the upload, hashing and error mapping live in
            // PutResultAsync.
            await PutResultAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates asynchronous deletion of an S3 object using stream
        /// </summary>
        /// <param name="request">Data about what to delete.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task DeleteStreamAsync(IDeleteModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            Log.DebugFormat("DeleteStreamAsync (AWSSDK): ProjectId = {0}, ModelId = {1}, Key = {2}", request.ProjectId, request.ModelId, request.Key);

            // The delete is waited on synchronously, so it runs on the thread pool. Cancellation is
            // checked once, just before the delete.
            await Task.Factory.StartNew(() =>
                {
                    // The client is not disposed after the delete.
                    IAmazonS3 s3Client = CreateS3Client(request);
                    string bucket = GetBucketName(request);
                    string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

                    cancellationToken.ThrowIfCancellationRequested();
                    // Blocks the pool thread until S3 answers; any SDK error surfaces through the
                    // returned task.
                    s3Client.DeleteObjectAsync(bucket, key, cancellationToken).GetAwaiter().GetResult();
                }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates the deletion of a file from an Uri.
        /// </summary>
        /// <param name="request">Information about the file to get from the store.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        public async Task DeleteStreamAsync(IDeleteDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            var correlationId = Guid.NewGuid();
            Log.DebugFormat("DeleteStreamAsync (HTTP), CorrelationId = {0}: Uri = {1}", correlationId, request.Uri);
            HttpResponseMessage response = null;
            try
            {
                // Sent on the shared client; the response is not disposed here.
                response = await _client.DeleteWithRetryAsync(request.Uri, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // A non-success status becomes an HttpRequestException, handled below.
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException exception)
            {
                string logMessage = string.Format("DeleteStramAsync (HTTP), CorrelationId = {0}", correlationId);
                Log.Error(logMessage, exception);
                // With a response the caller gets its status code as a status exception; a
                // transport failure without a response is rethrown as it is.
                if (response != null)
                {
                    throw new HttpRequestStatusException(response.StatusCode);
                }

                throw;
            }
        }

        /// <summary>
        /// Shared upload path for files and streams: callers pass exactly one of stream and
        /// filePath. It computes the MD5 metadata, then uploads with retries that use the MD5-aware
        /// error detection strategy.
        /// </summary>
        private async Task PutDataAsync(IPutDataRequest request, Stream stream, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            var correlationId = Guid.NewGuid();
            Log.DebugFormat("PutDataASync (AWSSDK), CorrelationId = {0}: Key = {1}, ContentType = {2}", correlationId, request.Key, request.ContentType);

            // Client and transfer utility are created per call and not disposed here.
            var client = CreateS3Client(request);
            var transfer = new TransferUtility(client, _transferConfig);

            var uploadRequest = new TransferUtilityUploadRequest
            {
                BucketName = GetBucketName(request),
                ContentType = request.ContentType,
                // The caller's stream stays open, so a retry can read it again.
                AutoCloseStream = false,
                FilePath = filePath,
                InputStream = stream,
                Key = request.Key,
                ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
            };
            // Runs before the upload so the hash travels as object metadata; if hashing fails the
            // upload still runs, without the metadata.
            ApplyMD5Hash(correlationId, ref uploadRequest);
            Log.DebugFormat("Uploading data to S3 bucket:{0}", uploadRequest.BucketName);
            try
            {
                // The same upload request is reused on every attempt; the detection strategy
                // decides which failures are retried.
                await GetDefaultRetryPolicy().ExecuteAsync(async () =>
                {
                    await transfer.UploadAsync(uploadRequest, cancellationToken).ConfigureAwait(false);
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (AmazonS3Exception exception)
            {
                string logMessage = string.Format("PutDataAsync (AWSSDK), CorrelationId = {0}", correlationId);
                Log.Error(logMessage, exception);
                // Only AmazonS3Exception is mapped to BadGateway with the fixed text shown; other
                // exceptions reach the caller unchanged.
                throw new HttpRequestStatusException(HttpStatusCode.BadGateway, "MD5 digest does not agree on upload after many retries.  Please investigate possible network error");
            }
        }

        /// <summary>
        /// Initiates the upload of a JSON Stream to S3 using stream
        /// </summary>
        /// <param name="request">Data containing what to put.</param>
        /// <returns>The task representing the asynchronous operation.</returns>
        private async Task PutResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var correlationId = Guid.NewGuid();
            // Logs the request's ToString, whatever that type produces.
            Log.DebugFormat("PutResultASync (AWSSDK), CorrelationId = {0}: request = {1}", correlationId, request.ToString());
            try
            {
                var client = CreateS3Client(request);
                using (var transfer = new TransferUtility(client, _transferConfig))
                {
                    // The JSON is encoded as UTF-8 into a memory stream, disposed after the upload
                    // finishes or fails.
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(request.Json)))
                    {
                        string bucket = GetBucketName(request);
                        string key = CreateMessageKey(request.KeyPath);

                        // AutoResetStreamPosition matters here: ApplyMD5Hash reads the memory
                        // stream to its end, and the reset lets each upload attempt send it from
                        // the start.
                        var uploadRequest = new TransferUtilityUploadRequest
                        {
                            AutoCloseStream = false,
                            AutoResetStreamPosition = true,
                            BucketName = bucket,
                            ContentType = "application/json",
                            InputStream = stream,
                            Key = key,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        // Hashing happens before the first attempt, so all attempts carry the same
                        // MD5 metadata.
                        ApplyMD5Hash(correlationId, ref uploadRequest);

                        Log.DebugFormat("Uploading message result to S3 bucket:{0}", uploadRequest.BucketName);

                        await GetDefaultRetryPolicy().ExecuteAsync(async () =>
                            {
                                await transfer.UploadAsync(uploadRequest, cancellationToken).ConfigureAwait(false);
                            }, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                string logMessage = string.Format("PutResultASync (AWSSDK), CorrelationId = {0}:  An error occurred uploading message result to S3.", correlationId);
                Log.Error(logMessage, exception);
                // Every failure, SDK or otherwise, becomes a 500 status exception whose message is
                // the logged text.
                throw new HttpRequestStatusException(HttpStatusCode.InternalServerError, logMessage);
            }
        }

        /// <summary>
        /// Builds a new policy per call: backoff values from the shared default options, with
        /// S3MD5ErrorDetectionStrategy deciding which exceptions are retried. Both upload paths use
        /// it.
        /// </summary>
        private RetryPolicy GetDefaultRetryPolicy()
        {
            var options = RetryOptions.DefaultExponential;
            var retryStrategy = new ExponentialBackoff(null, options.RetryCount, options.MinBackoff, options.MaxBackoff, options.Backoff, options.FirstFastRetry);
            return new RetryPolicy(new S3MD5ErrorDetectionStrategy(), retryStrategy);
        }


        /// <summary>
        /// Gets the URI schemes supported by this data storage service.
        /// </summary>
        public string[] SupportedSchemes
        {
            // Returns the shared array itself, so callers see the same instance each time.
            get { return _supportedSchemes; }
        }

        /// <summary>
        /// Builds an S3 client for one call. Temporary credentials and region from the request's
        /// metadata take priority; otherwise credentials come from the cached configuration set and
        /// the region from configuration.
        /// </summary>
        private IAmazonS3 CreateS3Client(IRequest request)
        {
            AWSCredentials credentials;
            // When the metadata lacks temporary credentials, the configured ones are used; a
            // request may override the region only, the credentials only, or both.
            bool retrievedCredentialsFromRequest = MetadataTags.TryGetValue(request, MetadataTags.TemporaryCredentials, out credentials);
            if (!retrievedCredentialsFromRequest)
            {
                credentials = GetCredentialsFromConfig();
            }

            string systemName;
            if (!MetadataTags.TryGetValue(request, MetadataTags.Region, out systemName))
            {
                systemName = StorageConfiguration.Section.S3.Region.SystemName;
            }

            // A new client is created on every call. Callers that do not dispose it leave it to
            // the garbage collector.
            // A configured service URL (an S3-compatible server) replaces the region's AWS endpoint.
            var serviceUrl = StorageConfiguration.Section.S3.Region.ServiceUrl;
            // Without a service URL the region name picks the AWS endpoint; with one, path-style
            // addressing is used and the region name is used only to sign requests.
            return string.IsNullOrEmpty(serviceUrl)
                ? new AmazonS3Client(credentials, RegionEndpoint.GetBySystemName(systemName))
                : new AmazonS3Client(credentials, new AmazonS3Config { ServiceURL = serviceUrl, ForcePathStyle = true, AuthenticationRegion = systemName });
        }

        private string GetBucketName(IRequest request)
        {
            string bucketName;

            // The bucket in the request's metadata wins; otherwise the configured bucket is used,
            // the same value TryGetConfigurationValue reports.
            bool retrievedBucketFromRequest = MetadataTags.TryGetValue(request, MetadataTags.DataLocation, out bucketName);
            if (!retrievedBucketFromRequest)
            {
                bucketName = StorageConfiguration.Section.S3.Region.BucketName;
            }

            return bucketName;
        }

        private static AWSCredentials GetCredentialsFromConfig()
        {
            // Once built, the same credentials object is returned to every caller, so
            // configuration changes after the first build are not seen.
            if (_credentials != null)
            {
                return _credentials;
            }

            var config = StorageConfiguration.Section.S3;
            // The configured type picks the source: keys from configuration, environment
            // variables, or the instance profile.
            switch (config.Credentials.CredentialsType)
            {
                case S3CredentialType.Basic:
                    _credentials = new BasicAWSCredentials(config.Credentials.AccessKey, config.Credentials.SecretKey);
                    break;
                case S3CredentialType.Environment:
                    _credentials = new EnvironmentVariablesAWSCredentials();
                    break;
                case S3CredentialType.InstanceProfile:
                    _credentials = new InstanceProfileAWSCredentials();
                    break;
                // An unknown type throws on every call, since nothing is cached in this path.
                default:
                    Log.Error("GetCredentialsFromConfig: Invalid credentials");
                    throw new InvalidOperationException("Invalid Credentials");
            }

            return _credentials;
        }

        private TransferUtilityConfig CreateTransferUtilityConfig()
        {
            S3UploadElement uploadSetting = StorageConfiguration.Section.S3.Upload;

            var transferConfig = new TransferUtilityConfig();

            // A configured zero keeps the SDK's own default for that setting; the same holds for
            // the part-upload threshold below.
            if (uploadSetting.ConcurrentRequests != 0)
            {
                transferConfig.ConcurrentServiceRequests = uploadSetting.ConcurrentRequests;
            }

            if (uploadSetting.MinSizeBeforePartUpload != 0)
            {
                transferConfig.MinSizeBeforePartUpload = uploadSetting.MinSizeBeforePartUpload;
            }

            return transferConfig;
        }

        private byte[] ExtractMD5(HttpResponseMessage response)
        {
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(Md5Metadata, out values))
            {
                var header = values.FirstOrDefault();
                if (header != null)
                {
                    // The header is base64 text, decoded to raw bytes to compare with
                    // ComputeFileMD5; a malformed value throws FormatException, which in a
                    // download attempt reaches the retry policy.
                    return Convert.FromBase64String(header);
                }
            }
            return null;
        }

        private string ExtractCFID(HttpResponseMessage response)
        {
            // An empty string marks a response without the header, for logging only.
            var cfId = "";
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(CloudfrontId, out values))
            {
                cfId = values.FirstOrDefault();
            }
            return cfId;
        }

        private bool ValidateContentLength(HttpResponseMessage response, long length)
        {
            // A missing Content-Length header, as with a chunked response, makes the check fail.
            var expectedSize = response.Content.Headers.ContentLength;
            // The expected size must be known and match exactly.
            return expectedSize != null && expectedSize == length;
        }

        /// <summary>
        /// Adds the base64 MD5 of the upload content to the request's metadata under the same
        /// header name that downloads read. A stream is hashed from its current position to its
        /// end, leaving the position at the end; a file is opened and read whole. Any failure is
        /// logged and swallowed, and the request then goes out without the metadata; with neither
        /// stream nor path set, ToBase64String throws on the null hash and takes this path.
        /// </summary>
        private void ApplyMD5Hash(Guid correlationId, ref TransferUtilityUploadRequest transferRequest)
        {
            try
            {
                using (var md5Check = System.Security.Cryptography.MD5.Create())
                {
                    byte[] md5hash = null;
                    if (transferRequest.InputStream != null)
                    {
                        md5hash = md5Check.ComputeHash(transferRequest.InputStream);
                    }
                    else if (transferRequest.FilePath != null)
                    {
                        using (FileStream stream = File.OpenRead(transferRequest.FilePath))
                        {
                            md5hash = md5Check.ComputeHash(stream);
                        }
                    }
                    var md5InString = Convert.ToBase64String(md5hash);
                    transferRequest.Metadata.Add(Md5Metadata, md5InString);
                    Log.DebugFormat("ApplyMD5Hash (CorrelationId = {0}): HashInString = {1}", correlationId, md5InString);
                }
            }
            catch (Exception e)
            {
                string logMessage = string.Format("ApplyMD5Hash (CorrelationId = {0}): Exception in MD5 calculation", correlationId);
                Log.Error(logMessage, e);
            }
        }
    }
}
