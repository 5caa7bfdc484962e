/*
 * Parses a release listing into OvermindReleaseInfo entries and keeps those newer than a given
 * version. Each line holds a filename, a version and a hash separated by tabs, with an optional
 * fourth field. A line that doesn't match, or whose version can't be read, is dropped rather than
 * failing the result. Both methods wrap their output in a successful Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    public static class SquirrelLikeUpdaterUtils
    {
        private static readonly Regex VersionRegex = new Regex(@"(?<major>\d+).(?<minor>\d+).(?<patch>\d+)(?:.(?<counter>\d+))?");

        private static readonly Regex ReleaseLineRegex =
            new Regex(@"(?<filename>[^\t]*)\t(?<version>[^\t]*)\t(?<hash>[^\t]*)(?:\t(?<percent>[^\t]*))?");

        /// <summary>
        /// The comparison uses System.Version, where a missing component ranks lower, so a parsed
        /// 1.2.3 counts as older than a current 1.2.3.0.
        /// </summary>
        public static Result<List<OvermindReleaseInfo>, Exception> FilterNewVersions(List<OvermindReleaseInfo> availableReleases, Version currentVersion)
        {
            return Result.Success<List<OvermindReleaseInfo>, Exception>(
                availableReleases.Where(x => x.Version > currentVersion).ToList());
        }

        public static Result<List<OvermindReleaseInfo>, Exception> Parse(string text)
        {
            // Trim removes a trailing \r, so both \n and \r\n line endings work.
            return Result.Success<List<OvermindReleaseInfo>, Exception>(
                text.Split('\n')
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s =>
                    {
                        // A line with a filename, a tab, 1.2.3, a tab and a hash yields those
                        // three fields; the optional fourth field is ignored.
                        var match = ReleaseLineRegex.Match(s);
                        if (!match.Success) return null;

                        var version = ParseVersion(match.Groups["version"].Value);
                        if (version == null) return null;

                        return new OvermindReleaseInfo
                        {
                            Name = match.Groups["filename"].Value,
                            Version = version,
                            Hash = match.Groups["hash"].Value
                        };
                    })
                    .Where(x => x != null)
                    .ToList());
        }

        private static Version ParseVersion(string versionStr)
        {
            // The match is not anchored, so the first three-part number found anywhere in the
            // string is used. A fourth part is matched but left out of the Version.
            var match = VersionRegex.Match(versionStr);
            if (!match.Success) return null;

            var majorRes = int.TryParse(match.Groups["major"].Value, out var major);
            var minorRes = int.TryParse(match.Groups["minor"].Value, out var minor);
            var patchRes = int.TryParse(match.Groups["patch"].Value, out var patch);

            // TryParse fails on digit runs too large for an int, which drops that line.
            if (!majorRes || !minorRes || !patchRes) return null;

            return new Version(major, minor, patch);
        }
    }

    public class OvermindReleaseInfo
    {
        public string Name { get; set; }
        public Version Version { get; set; }
        public string Hash { get; set; }
    }
}
