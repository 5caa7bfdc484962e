using System.IO;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
    #region Known model data stream types

    /// <summary>
    /// Known model data stream type
    /// </summary>
    public enum ModelDataStreamType
    {
        /// <summary>
        /// Global data stream
        /// </summary>
        mdstGlobalData,

        /// <summary>
        /// History table stream
        /// </summary>
        mdstHistoryTable,

        /// <summary>
        /// Element table stream
        /// </summary>
        mdstElementTable,

        /// <summary>
        /// Workset table stream
        /// </summary>
        mdstWorksetTable,

        /// <summary>
        /// Increment table stream
        /// </summary>
        mdstIncrementTable,

        /// <summary>
        /// Formats data stream
        /// </summary>
        mdstFormats,

        /// <summary>
        /// Contents stream
        /// </summary>
        mdstContents,

        /// <summary>
        /// Preview thumbnail
        /// </summary>
        mdstPreview,

        /// <summary>
        /// Basic file info
        /// </summary>
        mdstBasicFileInfo,

        /// <summary>
        /// Content documents stream
        /// </summary>
        mdstContentDocuments,

        /// <summary>
        /// Transmission data stream
        /// </summary>
        mdstTransmissionData,

        /// <summary>
        /// Project Information
        /// </summary>
        mdstProjectInformation,

        /// <summary>
        /// Link Information
        /// </summary>
        mdstLinkData,

        // Required for Vegas which is Element Stream file based workshared model (, has no DocX stream/file).
        /// <summary>
        /// Element stream
        /// </summary>
        mdstElementStream,
        /// <summary>
        /// Steel 12.5  data stream
        /// </summary>
        mdstSteelIncrementStream,

        /// <summary>
        /// First Non Element stream
        /// </summary>
        mdstFirstNonElementStream = mdstGlobalData,

        // mdstBasicFileInfo is the last standard stream for R11, R12, 2007, 2008
        /// <summary>
        /// Last Non Element stream
        /// </summary>
        mdstLastNonElementStream2011 = mdstBasicFileInfo,

        // mdstTransmissionData is the last standard stream for >=2012
        /// <summary>
        /// Last Non Element stream
        /// </summary>
        mdstLastNonElementStream2012 = mdstTransmissionData,

        // mdstProjectInformation is the last standard stream for >=2013
        /// <summary>
        /// Last Non Element stream
        /// </summary>
        mdstLastNonElementStream2013 = mdstProjectInformation,
        /// <summary>
        /// This marks the current last non-element stream. The member below aliases it.
        /// </summary>
        mdstLastNonElementStream2015 = mdstLinkData,
        
        /// <summary>
        /// Last Non Element stream
        /// </summary>
        mdstLastNonElementStream = mdstLastNonElementStream2015,
    }

    #endregion
}
