/*
 * Contract for asking whether a given model version is available in a cache.
 */
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.Client.Helper
{
    public interface ICacheModelProvider
    {
        bool HasVersion(ModelVersion version); 
    }
}
