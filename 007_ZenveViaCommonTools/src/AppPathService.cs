/*
 * Resolves the program-data bin path; any exception becomes a failed Result, logged as a warning.
 */
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
	public class AppPathService : IAppPathService
	{
		public Result<string> GetBinPath()
		{
			return Result.Try(() => PathUtils.ToProgramDataPath("bin"), ResultExt.LogWarning("AppPathService.GetBinPath"));
		}
	}
}
