namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The RelinquishOperationOption defines the different ways a relinquishing operation
    /// may be conducted on the server.
    /// </summary>
    public enum RelinquishOperationOption
    {
        // Used by the client to indicate the desired relinquish operation
        None,       // client wishes to do perform nothing
        /// <summary>
        /// These options are not a DataContract, so they are not listed as wire enum values here.
        /// The implicit values start at None = 0.
        /// </summary>
        All,        // client wishes to do a complete relinquish
        Partial,    // client wishes to do a partial relinquish
    }
}
