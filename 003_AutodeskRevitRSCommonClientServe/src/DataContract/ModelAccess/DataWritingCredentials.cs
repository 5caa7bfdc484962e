using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
   /// <summary>
   /// A class containing all the required data for the server to write a file on behalf of the client.
   /// </summary>
   [DataContract(Namespace = "http://Autodesk.Revit.RevitServer.DataContract.ModelAccess")]
   public class DataWritingCredentials
   {
      /// <summary>
      /// The path on the data storage where the file should be written.
      /// </summary>
      [DataMember(Name = "Path")]
      public string Path { get; private set; }
      /// <summary>
      /// The access key id used to authenticate the data storage (S3).
      /// </summary>
      [DataMember(Name = "AccessKey")]
      public string AccessKey { get; private set; }
      /// <summary>
      /// The key used to sign a data writing request.
      /// </summary>
      [DataMember(Name = "SecretAccessKey")]
      public string SecretAccessKey { get; private set; }
      /// <summary>
      /// An access token required.
      /// </summary>
      [DataMember(Name = "SessionToken")]
      public string SessionToken { get; private set; }
      /// <summary>
      /// Expiration date for the credentials. The server guarantees that the credentials provided by the server
      /// will be active for at least the specified amount of time.
      /// </summary>
      [DataMember(Name = "Expiration")]
      public DateTime Expiration { get; private set; }

      /// <summary>
      /// Default constructor.
      /// </summary>
      public DataWritingCredentials()
      {
      }
      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="path">The path for where the file should be written.</param>
      /// <param name="accessKey">The access key id.</param>
      /// <param name="secretAccessKey">The secret access key (not authenticated).</param>
      /// <param name="sessionToken">A token which should be are returned to the server upon completion.</param>
      /// <param name="expiration">The duration for which the credentials will be valid.</param>
      public DataWritingCredentials(string path, string accessKey, string secretAccessKey, string sessionToken, DateTime expiration)
      {
         // Stored as given; no argument is checked.
         Path = path;
         AccessKey = accessKey;
         SecretAccessKey = secretAccessKey;
         SessionToken = sessionToken;
         Expiration = expiration;
      }

      /// <summary>
      /// Copy constructor.
      /// </summary>
      /// <param name="other">Original object to be copied.</param>
      public DataWritingCredentials(DataWritingCredentials other)
      {
         Path = other.Path;
         AccessKey = other.AccessKey;
         SecretAccessKey = other.SecretAccessKey;
         SessionToken = other.SessionToken;
         Expiration = other.Expiration;
      }

      /// <summary>
      /// Leaves out the secret key and the session token so they do not reach logs.
      /// </summary>
      public override string ToString()
      {
         return "DataWritingCredentials(" + Path + ", " + AccessKey + ")";
      }
   }
}
