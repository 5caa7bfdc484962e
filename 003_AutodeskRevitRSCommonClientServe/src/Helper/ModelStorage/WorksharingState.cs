using System.IO;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
    /// <summary>
    /// Worksharing state
    /// </summary>
    public enum WorksharingState
    {
        /// <summary>
        /// Standard central model.
        /// </summary>
        WS_Central = 0,

        /// <summary>
        /// Standard local file based workshared (registered to central)
        /// </summary>
        WS_Local = 1,

        /// <summary>
        /// Temporarily created local file that IS registered to central
        /// and File->New->Local has not been called (yet).
        /// </summary>
        WS_InProgress = 2,

        /// <summary>
        /// Intermediate state, local has been created and saved into file but still
        /// needs to open.  If you are checking for 'local' you need to check for this
        /// state as well
        /// </summary>
        WS_CreatedLocal = 3,

        /// <summary>
        /// End of known list.  Also used as 'not set'.
        /// </summary>
        WS_MAX = 4,
    }
}
