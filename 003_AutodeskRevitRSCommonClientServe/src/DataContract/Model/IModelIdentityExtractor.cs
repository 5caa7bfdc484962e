using System.Linq;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// This interface is intended to be used by all client methods wishing to have
    /// a model identity extracted from their arguments
    /// </summary>
    public interface IModelIdentityExtractor
    {
        /// <summary>
        /// Method to obtain model identity argument
        /// </summary>
        ModelIdentity extractModelIdentity();
    }
}
