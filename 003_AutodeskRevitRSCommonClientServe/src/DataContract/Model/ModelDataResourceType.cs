using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// ModelDataResourceType defines the possible types of resources
    /// we can find on a model.
    /// </summary>
    [DataContract(Name = "ModelDataResourceType", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public enum ModelDataResourceType
    {
        // Special values
        [EnumMember]
        Invalid = -1,

        // The five main files
        [EnumMember]
        GlobalData = 0,

        /// <summary>
        /// These numbers travel on the wire, so existing values must never change.
        /// </summary>
        [EnumMember]
        HistoryTable = 1,

        [EnumMember]
        ElementTable = 2,

        [EnumMember]
        ContentDocuments = 3,

        [EnumMember]
        WorksetTable = 4,

        /// <summary>
        /// This one is optional, it will not be there if we don't
        /// have any increment files to map
        /// </summary>
        [EnumMember]
        IncrementTable = 5,

        /// <summary>
        /// This one is optional, it will not be there the file is new
        /// or old
        /// </summary>
        [EnumMember]
        Formats = 6,

        // Optional contents (not mapped)
        [EnumMember]
        Contents = 7,
        [EnumMember]
        Preview = 8,
        [EnumMember]
        BasicFileInfo = 9,
        [EnumMember]
        TransmissionData = 10,
        [EnumMember]
        ProjectInformation = 11,

        // New for Vegas
        [EnumMember]
        ElementStream = 12,

        // New for Showtime
        [EnumMember]
        PermissionsData = 13,

        // new for 2017
        [EnumMember]
        BackupElementsAndWorksetsPermissionData = 14,

        [EnumMember]
        LinkData = 15,

        [EnumMember]
        SteelIncrementStream = 16,

        /// <summary>
        /// First and Last bound a range loop over the mapped values. Last must be updated when a
        /// new type is appended.
        /// </summary>
        First = GlobalData,
        Last  = SteelIncrementStream,
    }
}
