/*
 * Flags data contract for model properties; None (0) is the default and NonWorkshared sets bit 1.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    [DataContract(Name = "ModelProperties", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    [FlagsAttribute]
    public enum ModelProperties
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        NonWorkshared = 1
    }
}
