/*
 * Identifies where a model lives: a central server, a path relative to it, a location type and a
 * region. The full constructor normalizes the path first. Equals then matches server, region and
 * path without regard to case under the current culture, and the type exactly. Only server, path
 * and type are data members; the region is held only in memory.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Diagnostics;
   using global::System.Text;
   using global::System.IO;
   using global::System.Linq;
   using global::System.Collections.Generic;

   using global::System.Runtime.Serialization;

   [DataContract (Name="ModelLocation", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class ModelLocation
   {
      [DataMember (Name="CentralServer")]
      private string mCentralServer;
      [DataMember (Name="RelativePath")]
      private string mRelativePath;
      [DataMember (Name="ModelLocationType")]
      private ModelLocationType mModelLocationType;
      /// <summary>
      /// This field is not a data member, so a location rebuilt by data contract deserialization
      /// has a null Region; only the constructors set it.
      /// </summary>
      private readonly string mRegion;

      public ModelLocation()
      {
      }

      public ModelLocation (string centralServer, string relativePath, ModelLocationType type, string region)
      {
         mCentralServer = centralServer;
         mRelativePath = reconcileRelativePath (relativePath);
         mModelLocationType = type;
         mRegion = region;
      }

      public ModelLocation (ModelLocation otherModelPath)
      {
         // Copies the path as stored, without normalizing it again.
         mCentralServer = otherModelPath.mCentralServer;
         mRelativePath = otherModelPath.mRelativePath;
         mModelLocationType = otherModelPath.mModelLocationType;
         mRegion = otherModelPath.mRegion;
      }

      public string CentralServer
      {
         get
         {
            return this.mCentralServer;
         }
      }

      public string RelativePath
      {
         get
         {
            return this.mRelativePath;
         }
      }

      public ModelLocationType Type
      {
         get
         {
            return mModelLocationType;
         }
      }

      public string Region
      {
         get
         {
            return this.mRegion;
         }
      }

      public override bool Equals (object obj)
      {
         var rhs = (obj as ModelLocation);
         return ((rhs != null) &&
            CompareRegionAndServer (rhs) &&
            (string.Compare (this.mRelativePath, rhs.mRelativePath, StringComparison.CurrentCultureIgnoreCase) == 0) &&
            (this.mModelLocationType == rhs.mModelLocationType)
         );
      }

      public override int GetHashCode()
      {
         // Hashes only the path, with the same case-insensitive comparer that Equals uses, so
         // equal locations hash alike; a null path hashes like an empty one.
         return StringComparer.CurrentCultureIgnoreCase.GetHashCode (this.mRelativePath ?? string.Empty);
      }

      public override string ToString()
      {
         return string.Format ("ModelLocation({0}:{1}:{2})", this.mRegion, this.mCentralServer, this.mRelativePath);
      }

      private bool CompareRegionAndServer (ModelLocation rhs)
      {
         // string.Compare counts two nulls as equal and null as lower than any string, so two
         // locations that both lack a server still match on that part.
         return ((rhs != null) &&
            (string.Compare (this.mCentralServer, rhs.mCentralServer, StringComparison.CurrentCultureIgnoreCase) == 0) &&
            (string.Compare (this.mRegion, rhs.mRegion, StringComparison.CurrentCultureIgnoreCase) == 0));
      }

      private string reconcileRelativePath (string relativePath)
      {
         // A null or empty path becomes an empty string rather than staying null.
         if (string.IsNullOrEmpty (relativePath))
         {
            return string.Empty;
         }
         else
         {
            // Turns alternate separators into the platform's own and strips leading ones. On
            // Windows "/Projects/Tower.rvt" becomes "Projects\Tower.rvt", and "\\A\B" becomes
            // "A\B".
            return relativePath.Replace (Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimStart (new char[] {Path.DirectorySeparatorChar});
         }
      }
   }
}
