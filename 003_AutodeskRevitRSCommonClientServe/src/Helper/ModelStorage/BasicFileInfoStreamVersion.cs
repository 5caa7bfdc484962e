using System.IO;
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
    #region Basic File info versions

    /// <summary>
    /// BasicFileInfo stream versions
    /// </summary>
    public enum BasicFileInfoStreamVersion
    {
        /// <summary>
        /// Orig format
        /// </summary>
        BFISV_Orig,
        /// <summary>
        /// Added last save path
        /// </summary>
        BFISV_LastSavePath,
        /// <summary>
        /// Added Detailed build version to store full path
        /// for the build version
        /// </summary>
        BFISV_DetailedBuildVersion,
        /// <summary>
        /// Added OpenWorksetDefault
        /// </summary>
        BFISV_OpenWorksetDefault,
        /// <summary>
        /// Added 'IsLT' status
        ///	LT downgrade bug fix
        /// </summary>
        BFISV_IsLT,
        /// <summary>
        /// Added CentralModelIdentity
        /// </summary>
        BFISV_CentralModelIdentity,
        /// <summary>
        /// LCID of Language under which model was saved.
        /// </summary>
        BFISV_LocaleWhenSaved,
        /// <summary>
        ///	All local changes saved to central
        /// </summary>
        BFISV_AllLocalChangesSavedToCentral,
        /// <summary>
        /// Members have implicit, increasing values that act as stream format versions. New ones
        /// must be added before BFISV_Max.
        /// </summary>
        BFISV_LatestCentralVersionAndEpisode,
        /// <summary>
        /// SingleUserCC
        /// </summary>
        BFISV_UniqueDocumentVersionIdentifier,
        /// <summary>
        /// Reading code compares these against the stored version, so the order must never change.
        /// </summary>
        BFISV_ModelIdentity,
        BFISV_IsSingleUserCloudModel,
        /// <summary>
        /// For legacy format representation
        /// </summary>
        BFISV_Format,
        BFISV_Author,
        BFISV_ClientAppName,
        /// <summary>
        /// End of stream versions
        /// </summary>
        BFISV_Max
    }

    #endregion
}
