using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Values are implicit and start at 0. New formats must be appended before Latest, and Latest
    /// must be moved to the new last member.
    /// </summary>
    [DataContract(Name = "DataFormatVersion", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum DataFormatVersion
    {
        /// <summary>
        /// Original streams.
        /// </summary>
        [EnumMember]
        First,

        /// <summary>
        /// The content documents stream is required data.
        /// </summary>
        [EnumMember]
        HaveContentDocumentsStream,

        /// <summary>
        /// The transmission data stream is required data.
        /// </summary>
        [EnumMember]
        HaveTransmissionDataStream,

        /// <summary>
        /// Project Information
        /// </summary>
        [EnumMember]
        HaveProjectInformationStream,

        /// <summary>
        /// Link Model Mapping
        /// </summary>
        [EnumMember]
        HaveLinkDataStream,

        /// <summary>
        /// Latest is an alias with no EnumMember, so it never goes on the wire as its own name.
        /// </summary>
        Latest = HaveLinkDataStream
    }
}
