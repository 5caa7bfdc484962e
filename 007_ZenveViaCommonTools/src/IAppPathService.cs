using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Service to get application paths.
    /// </summary>
    public interface IAppPathService
    {
        /// <summary>
        /// Gets the path to bin folder.
        /// </summary>
        Result<string> GetBinPath();
    }
}
