using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The implicit values run 0 to 4 in declaration order. Reordering them changes the meaning of
    /// stored versions.
    /// </summary>
    [DataContract(Name = "ProductReleaseVersion", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum ProductReleaseVersion
    {
        /// <summary>
        /// Versions before 53 never had release concept.
        /// </summary>
        [EnumMember]
        VersionPre2014,

        /// <summary>
        /// On 53, we add this version to distinguish data format between 2013 and 2014
        /// that is Vegas release.
        /// </summary>
        [EnumMember]
        Version2014,

        /// <summary>
        /// On 54, we add this version to distinguish data format between 2014 and 2015,
        /// that is Showtime release.
        /// </summary>
        [EnumMember]
        Version2015,

        /// <summary>
        /// On 55, /55/2016/src/DesignData/DesignDataCommon/Model.cpp:225,
        /// We add this version to distinguish data format between 2015 and 2016,
        /// that is Lottsa release.
        /// </summary>
        [EnumMember]
        Version2016,

        /// <summary>
        /// 2017
        /// </summary>
        [EnumMember]
        Version2017,

        /// <summary>
        /// Latest has to follow the newest member.
        /// </summary>
        Latest = Version2017
    }
}
