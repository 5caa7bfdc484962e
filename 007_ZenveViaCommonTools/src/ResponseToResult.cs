namespace ZenveVia.Common.Tools
{
    using System.Net.Http;
    using CSharpFunctionalExtensions;
    using Serilog;

    public static class ResponseToResult
    {
        /// <summary>
        /// Turns a non-success status into a failed Result carrying the exception message instead
        /// of throwing.
        /// </summary>
        public static Result ToResult(this HttpResponseMessage response)
        {
            try
            {
                response.EnsureSuccessStatusCode();
                return Result.Success();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error");
                return Result.Failure(ex.Message);
            }
        }
    }
}
