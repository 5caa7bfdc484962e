namespace Autodesk.Revit.RS.Common.ClientServer.Helper.OleFile
{
    /// <summary>
    /// Flags to define const variables in COM interface for StorageOleFile.
    /// These mapped to STGC in "objbase.h" or "objidl.h".
    /// </summary>
    public enum STGC
    {
        /// <summary>
        /// These are bit flags passed to IStorage.Commit and may be combined.
        /// </summary>
        STGC_DEFAULT = 0,
        STGC_OVERWRITE = 1,
        STGC_ONLYIFCURRENT = 2,
        STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 4,
        STGC_CONSOLIDATE = 8,
    }
}
