/*
 * Contract for objects that expose a readable and writable service session token.
 */
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    public interface IServiceSessionToken
    {
        ServiceSessionToken SessionToken { get; set; }
    }
}
