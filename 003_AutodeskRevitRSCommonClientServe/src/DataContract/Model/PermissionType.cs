using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// PermissionType defines the possible types of permissions we can find 
    /// on a model.
    /// </summary>
    [DataContract(Name = "PermissionType", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum PermissionType
    {
        /// <summary>
        /// Unspecified lies outside the First..Last range used for iteration.
        /// </summary>
        [EnumMember]
        Unspecified = 0,

        [EnumMember]
        User = 1,

        [EnumMember]
        Element = 2,

        [EnumMember]
        Workset = 3,

        [EnumMember]
        Request = 4,

        /// <summary>
        /// These are range markers without EnumMember. They are not separate wire values.
        /// </summary>
        FirstPermissionType = User,
        LastPermissionType = Request
    }
}
