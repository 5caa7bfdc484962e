/*
 * Storage configuration that carries a provider name and a string-to-string attribute map. The
 * private setters leave both values to the constructor and the data contract serializer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   [DataContract(Name = "RevitServerStorageConfiguration", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class RevitServerStorageConfiguration
   {
      [DataMember(Name = "ProviderName")]
      public string ProviderName {get; private set; }

      [DataMember(Name = "Attributes")]
      public Dictionary<string, string> Attributes { get; private set; }

      public RevitServerStorageConfiguration()
      {
      }

      public RevitServerStorageConfiguration(Dictionary<string, string> attributes, string providerName)
      {
         // Stores the caller's dictionary itself, not a copy, so later changes to that dictionary
         // show here.
         Attributes = attributes;
         ProviderName = providerName;
      }
   }
}
