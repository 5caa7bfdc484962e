using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// ModelDataResourceWriteAction defines the possible actions for
    /// a given resource.
    /// </summary>
    [DataContract(Name = "ModelDataResourceWriteAction", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum ModelDataResourceWriteAction
    {
        /// <summary>
        /// There are no explicit values, so the members serialize by name and the order of
        /// declaration sets their integer values.
        /// </summary>
        [EnumMember]
        Add,
        [EnumMember]
        Update,
        [EnumMember]
        Delete,
        [EnumMember]
        Obsolete
    }
}
