using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.ModelStorage
{
   /// <summary>
   /// Specialized stream object that stores basic information about a Revit model in disk.
   /// </summary>
   public class ModelBasicFileInfoStream : ModelNonElementStreamBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      public ModelBasicFileInfoStream(DataFormatVersion dataFormatVersion)
      : base(dataFormatVersion, ModelDataStreamType.mdstBasicFileInfo)
      {
      }

      /// <summary>
      /// Gives the name of the stream that holds the basic file info at the root of the model
      /// storage.
      /// </summary>
      public string getModelDataStreamIdentifierStreamName()
      {
         return m_ModelDataStreamIdentifier.StreamName;
      }
   }
}
