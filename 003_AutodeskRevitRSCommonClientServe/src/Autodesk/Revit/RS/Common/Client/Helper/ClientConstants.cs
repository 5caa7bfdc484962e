/*
 * Shared names for the client: company, process, cache folder and cache file extension strings,
 * plus the user name used when none is known.
 */
namespace Autodesk.Revit.RS.Common.Client.Helper
{
    public class ClientConstants
    {
        public const string CompanyName = "Autodesk";
        public const string RevitProcessName = "Revit";
        public const string LocalCacheName = "CollaborationCache";
        public const string CentralCacheName = "PacCache";
        public const string PacCacheVersionFileExtension = "ver";
        public const string PacCacheResourceFileExtension = "res";
        public const string UnknownUserName = "Unknown";
    }
}
