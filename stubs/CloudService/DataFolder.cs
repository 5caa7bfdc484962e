using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace CloudService
{
    /// <summary>
    /// The models of the data folder: data/&lt;project guid&gt;/&lt;model guid&gt;/&lt;number&gt;-&lt;episode guid&gt;/
    /// holds the resource files that version &lt;number&gt; changed, each named &lt;resource type&gt;.&lt;number&gt;.
    /// The folder is read on every call, so a version added while the service runs is served.
    /// </summary>
    public class DataFolder
    {
        private readonly string root;

        public DataFolder(string root)
        {
            this.root = root;
        }

        public class StoredVersion
        {
            public int Number;
            public Guid Episode;
            public string Folder;

            public ModelVersion ToModelVersion() =>
                new ModelVersion(new VersionNumber(Number), new ModelHistoryCheckInfo(new EpisodeGuid(new GUIDValue(Episode)), GUIDValue.Invalid));

            /// <summary>
            /// Each file of the version as a resource whose revision is the version number.
            /// </summary>
            public IEnumerable<(ModelDataResourceInfo Info, string Path)> Resources() =>
                Directory.GetFiles(Folder).OrderBy(f => f, StringComparer.Ordinal).Select(path =>
                {
                    var name = System.IO.Path.GetFileName(path);
                    var parts = name.Split('.');
                    var id = new ModelDataResourceId(Enum.Parse<ModelDataResourceType>(parts[0]), uint.Parse(parts[1]));
                    return (new ModelDataResourceInfo(id, (uint)Number) { ResourceFileName = name }, path);
                });
        }

        public string ModelFolder(Guid model) =>
            Directory.Exists(root)
                ? Directory.GetDirectories(root).SelectMany(Directory.GetDirectories)
                    .FirstOrDefault(d => Guid.TryParse(Path.GetFileName(d), out var g) && g == model)
                : null;

        /// <summary>
        /// The versions of a model in order, or null when the data folder has no such model.
        /// </summary>
        public List<StoredVersion> Versions(Guid model)
        {
            var folder = ModelFolder(model);
            if (folder == null)
            {
                return null;
            }
            return Directory.GetDirectories(folder)
                .Select(d => Path.GetFileName(d).Split('-', 2))
                .Where(p => p.Length == 2 && int.TryParse(p[0], out _) && Guid.TryParse(p[1], out _))
                .Select(p => new StoredVersion { Number = int.Parse(p[0]), Episode = Guid.Parse(p[1]), Folder = Path.Combine(folder, p[0] + "-" + p[1]) })
                .OrderBy(v => v.Number)
                .ToList();
        }

        /// <summary>
        /// The file behind a path relative to the data folder, if it lies inside it.
        /// </summary>
        public string File(string relativePath)
        {
            var full = Path.GetFullPath(Path.Combine(root, relativePath));
            return full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) && System.IO.File.Exists(full) ? full : null;
        }

        public string Relative(string path) => Path.GetRelativePath(root, path).Replace('\\', '/');
    }
}
