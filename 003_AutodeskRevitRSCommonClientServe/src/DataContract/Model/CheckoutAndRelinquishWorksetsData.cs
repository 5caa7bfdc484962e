using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Holds information about changing permission objects.
    /// </summary>
    [DataContract(Name = "CheckoutAndRelinquishWorksetsData", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
    public class CheckoutAndRelinquishWorksetsData
    {
        /// <summary>
        /// Creates an empty structure.
        /// </summary>
        public CheckoutAndRelinquishWorksetsData()
        {
            // Every collection starts empty and non-null, and the setters are private, so callers
            // add to these lists rather than replace them.
            WorksetsToCheckout = new List<WorksetPermissionId>();
            WorksetsToRelinquish = new List<WorksetPermissionId>();
            ElementsToKeepPermissions = new List<ElementPermissionId>();
            // Invalid means the episode is not set, which makes the ChangeAllOrNone switch decide
            // how conflicts are found.
            LastModificationEpisode = EpisodeId.Invalid;
            // Defaults to the stricter rule, under which any new episode that changes elements is
            // a conflict.
            ChangeAllOrNone = true;
        }

        /// <summary>
        /// Collection of workset permissions to check out.
        /// </summary>
        [DataMember(Name = "WorksetsToCheckout")]
        public ICollection<WorksetPermissionId> WorksetsToCheckout { get; private set; }

        /// <summary>
        /// Collection of workset permissions to relinquish.
        /// </summary>
        [DataMember(Name = "WorksetsToRelinquish")]
        public ICollection<WorksetPermissionId> WorksetsToRelinquish { get; private set; }

        /// <summary>
        /// Collection of element permissions to keep owning.
        /// </summary>
        [DataMember(Name = "ElementsToKeepPermissions")]
        public ICollection<ElementPermissionId> ElementsToKeepPermissions { get; private set; }

        /// <summary>
        /// The most recent episode in which an element modification was made.
        /// Mainly, this is used on BC.<p>
        /// If this value is set and a workset to check out is not present, then all new episodes containing modifications
        /// to elements in worksets not already checked out by requester will generate conflict.<p>
        /// On the other hand, if this value is not set, the "Change All or None" switch is examined.  If the switch is
        /// set to yes, then all new episodes containing modifications to elements will generate conflict.
        /// Otherwise, all new episodes containing modifications to elements _not_ already checked in or out
        /// will generate conflict.<p>
        /// If this value is set but no episodes can be found after this episode ID, then no conflict will be generated.<p>
        /// This value must be significant when make the checkout/relinquish call if there are new episodes indicating
        /// a conflict. Otherwise, the call will fail.
        /// </summary>
        [DataMember(Name = "LastModificationEpisode")]
        public EpisodeId LastModificationEpisode;

        /// <summary>
        /// Indicates the "Change All Or None" value set during an editing request.
        /// Set only when checking out / relinquishing on BC. Mainly this is to support old dgn revit.
        /// </summary>
        [DataMember(Name = "ChangeAllOrNone")]
        public bool ChangeAllOrNone;
    }
}
