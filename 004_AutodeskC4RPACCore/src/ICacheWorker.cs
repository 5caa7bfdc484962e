using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// ICacheWorker interface definition.
    /// </summary>
    public interface ICacheWorker
    {
        /// <summary>
        /// This method will create and initialize oxygen resource caches.
        /// </summary>
        /// <returns>Bredcrumb from previous run of host environment.</returns>
        Queue<ActivityInfo> CreateBreadcrumb();
    }
}
