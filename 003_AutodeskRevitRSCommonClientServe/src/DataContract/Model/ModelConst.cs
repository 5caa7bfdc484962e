namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Constants shared by the model data contracts.
    /// </summary>
    public static class ModelConst
    {
        public const string mDataContractNamespace = "http://Autodesk.Revit.RevitServer.DataContract.Model";
    }
}
