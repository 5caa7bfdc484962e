/*
 * Data contract enum of location types numbered from 1, so an unset field's default value of zero
 * matches none of the named members.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// ModelLocatinType defines different possible location types.
    /// </summary>
    [DataContract(Name = "ModelLocationType", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum ModelLocationType : int
    {
        [EnumMember]
        Server = 1,

        [EnumMember]
        Cloud = 2,

        [EnumMember]
        Temporary = 3
    }
}
