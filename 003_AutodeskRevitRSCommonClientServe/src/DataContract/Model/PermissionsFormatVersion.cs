/*
 * Data contract enum of permissions stream format versions, numbered 0 to 3, with Latest pointing
 * at the highest.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// PermissionsFormatVersion defines the versions of permissions streams supported
    /// </summary>
    [DataContract(Name = "PermissionsFormatVersion", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum PermissionsFormatVersion
    {
        [EnumMember]
        First = 0,

        [EnumMember]
        AddModifierField = 1,

        /// <summary>
        /// Shares value 1 with AddModifierField, so the two names compare equal.
        /// </summary>
        [EnumMember]
        UseTransaction = 1,

        [EnumMember]
        AddReadableElementInfoInRequest = 2,

        [EnumMember]
        AddPermissionsData = 3,

        Latest = AddPermissionsData
    }
}
