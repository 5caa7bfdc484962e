using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// An activity of the desktop client and its context: fields joined by '|', the project and
    /// model GUIDs first. Two activity infos are equal when their activity and context are, the
    /// context compared without regard to case; the cache creation time does not count.
    /// </summary>
    public class ActivityInfo : IEquatable<ActivityInfo>
    {
        public const char ContextSeparator = '|';

        public ActivityInfo(Activity activity, string context)
        {
            Activity = activity;
            ActivityContext = context;
        }

        public Activity Activity { get; }

        public string ActivityContext { get; }

        /// <summary>
        /// When the model was first cached; used to keep the most recent ones.
        /// </summary>
        public DateTime CacheCreationTimeUtc { get; set; }

        public string ModelGuidAsString => Field(1);

        /// <summary>
        /// The context field at the index, or null when the context is shorter.
        /// </summary>
        public string Field(int index)
        {
            var fields = (ActivityContext ?? string.Empty).Split(ContextSeparator);
            return index < fields.Length ? fields[index].Trim() : null;
        }

        /// <summary>
        /// "project|model|region", followed by "|forge project|version urn" for a controlled link.
        /// </summary>
        public static string BuildActivityContext(Activity activity, string projectGuid, string modelGuid, string region, Maybe<ControlledLinkInformation> lineageInfo)
        {
            var fields = new List<string> { projectGuid, modelGuid, region };
            if (lineageInfo.HasValue)
            {
                fields.Add(lineageInfo.Value.ForgeProjectId);
                fields.Add(lineageInfo.Value.VersionUrn);
            }
            return string.Join(ContextSeparator.ToString(), fields);
        }

        /// <summary>
        /// Orders the list by cache creation time, most recent first, and keeps the cache manager's
        /// queue depth of them.
        /// </summary>
        public static void SortAndTrimList(ref List<ActivityInfo> list)
        {
            list = list.OrderByDescending(a => a.CacheCreationTimeUtc).Take(PacCacheManager.Instance.QueueDepth).ToList();
        }

        public bool Equals(ActivityInfo other) =>
            other != null && Activity == other.Activity && string.Equals(ActivityContext, other.ActivityContext, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as ActivityInfo);

        public override int GetHashCode() => (ActivityContext ?? string.Empty).ToUpperInvariant().GetHashCode() ^ (int)Activity;

        public override string ToString() => $"{Activity}: {ActivityContext}";
    }
}
