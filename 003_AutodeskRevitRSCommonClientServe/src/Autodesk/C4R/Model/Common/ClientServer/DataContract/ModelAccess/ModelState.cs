using System.Runtime.Serialization;

namespace Autodesk.C4R.Model.Common.ClientServer.DataContract.ModelAccess
{
    /// <summary>
    /// ModelState defines the possible states a model
    /// can be in.
    /// </summary>
    [DataContract(Name = "ModelState", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum ModelState
    {
        /// <summary>
        /// No explicit values are given, so members serialize by name. Renaming one breaks older
        /// peers.
        /// </summary>
        [EnumMember]
        UPTODATE,
        [EnumMember]
        OUTOFDATE,
        [EnumMember]
        VERSION_ARCHIVED,
    }
}
