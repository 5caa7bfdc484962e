using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Holds information about changing permission objects.
    /// </summary>
    [DataContract(Name = "EditingRequestsData", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class EditingRequestsData
    {
        /// <summary>
        /// Creates an empty structure.
        /// </summary>
        public EditingRequestsData()
        {
            // All request lists start empty and non-null, so callers can add to them at once.
            RequestIdsToGrant = new List<PermissionRequestId>();
            ElementIdsToExcludeFromGrant = new List<ElementPermissionId>();
            RequestIdsToDeny = new List<PermissionRequestId>();
            RequestIdsToRetract = new List<PermissionRequestId>();
        }

        /// <summary>
        /// Collection of editig request to grant.
        /// </summary>
        [DataMember(Name = "RequestIdsToGrant")]
        public ICollection<PermissionRequestId> RequestIdsToGrant { get; private set; }

        /// <summary>
        /// Collection of element permissions to exclude from grant.
        /// </summary>
        [DataMember(Name = "ElementIdsToExcludeFromGrant")]
        public ICollection<ElementPermissionId> ElementIdsToExcludeFromGrant { get; private set; }

        /// <summary>
        /// Max number of element ids to grant.
        /// </summary>
        [DataMember(Name = "ElemCountToGrant")]
        public int ElemCountToGrant {get; set;}
        
        /// <summary>
        /// Collection of editig request to deny.
        /// </summary>
        [DataMember(Name = "RequestIdsToDeny")]
        public ICollection<PermissionRequestId> RequestIdsToDeny { get; private set; }

        /// <summary>
        /// Collection of editig request to retract.
        /// </summary>
        [DataMember(Name = "RequestIdsToRetract")]
        public ICollection<PermissionRequestId> RequestIdsToRetract { get; private set; }
    }
}
