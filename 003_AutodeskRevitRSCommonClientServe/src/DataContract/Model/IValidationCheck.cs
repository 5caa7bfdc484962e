namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// This interface is intended to be used by all client methods
    /// that are likely to need to verify the consistency of their
    /// argument
    /// </summary>
    public interface IValidationCheck
    {
        /// <summary>
        /// Method to verify that the object is valid
        /// </summary>
        bool isValid();
    }
}
