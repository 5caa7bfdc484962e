/*
 * Contract for a model cache that reports its latest version and appends, prunes or clears
 * resource maps.
 */
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    public interface ICacheModelManager
    {
        ModelVersion LatestVersion { get; }
        void Append(ModelDataResourceMap map);
        void RemoveObsolete(ModelDataResourceMap map);
        void Clear();
    }
}
