using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
    /// <summary>
    /// Bit 0 selects verbose progress messages, and bit 1 selects full rather than latest. These
    /// values are wire-visible, so they must not change.
    /// </summary>
    [DataContract(Name = "ReadDataOption", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
    public enum ReadDataOption
    {
        /// <summary>
        /// Gets the Latest revision, up to close gaps in revision sequence.
        /// </summary>
        [EnumMember]
        LatestRevisions = 0,

        /// <summary>
        /// Same as latest revision, but the service generates a message for every
        /// 1 megabyte of data sent.
        /// </summary>
        [EnumMember]
        LatestRevisionsVerbose = 1,

        /// <summary>
        /// Starts at version 0, retrives all revisions up to latest.
        /// </summary>
        [EnumMember]
        FullRevisions = 2,

        /// <summary>
        /// Same as full revision, but the service generates a message for every
        /// 1 megabyte of data sent.
        /// </summary>
        [EnumMember]
        FullRevisionsVerbose = 3,

        [EnumMember]
        AllResources = 4
    }
}
