namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    /// <summary>
    /// Flags to define const variables in COM interface for StorageOleFile.
    /// </summary>
    public enum STGFMT
    {
        /// <summary>
        /// These values are passed to the native storage open and create calls. Values 1 and 2 are
        /// not defined here.
        /// </summary>
        STGFMT_STORAGE = 0,
        STGFMT_FILE = 3,
        STGFMT_ANY = 4,
        STGFMT_DOCFILE = 5,
    }
}
