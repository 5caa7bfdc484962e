/*
 * Pairs a version number with history check data for a model. Equality and hashing look only at
 * Version, and CompareTo orders by its major part and then its minor part, so HistoryCheckInfo
 * never affects matching or sorting.
 */
namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   using global::System;
   using global::System.Collections.Generic;
   using global::System.Diagnostics;
   using global::System.Runtime.Serialization;

   [DataContract(Name="ModelVersion", Namespace="http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class ModelVersion : IComparable<ModelVersion>
   {
      /// <summary>
      /// Built once from Int32.MaxValue with invalid history ids. MaxModelVersion returns this same
      /// instance every time, so setting its properties changes it for every caller.
      /// </summary>
      static ModelVersion sMaxModelVersion = new ModelVersion (new VersionNumber (Int32.MaxValue), new ModelHistoryCheckInfo (EpisodeGuid.Invalid, GUIDValue.Invalid));

      #region Properties
      [DataMember(Name="Version")]
      public VersionNumber Version
      {
         get;
         set;
      }

      [DataMember(Name="HistoryCheckInfo")]
      public ModelHistoryCheckInfo HistoryCheckInfo
      {
         get;
         set;
      }

      public static ModelVersion MaxModelVersion
      {
         get
         {
            return sMaxModelVersion;
         }
      }
      #endregion

      public ModelVersion ()
      {
         // Starts with a new VersionNumber and invalid episode and GUID values, so neither
         // property is null.
         Version = new VersionNumber ();
         HistoryCheckInfo = new ModelHistoryCheckInfo (EpisodeGuid.Invalid, GUIDValue.Invalid);
      }

      public ModelVersion (VersionNumber version, ModelHistoryCheckInfo info)
      {
         Version = version;
         HistoryCheckInfo = info;
      }

      public override string ToString()
      {
         return string.Format ("ModelVersion(Version > {0} : HistoryCheckInfo > {1})",
            Version, HistoryCheckInfo);
      }

      public override int GetHashCode()
      {
         return Version.GetHashCode();
      }

      public override bool Equals(object obj)
      {
         var rhs = (obj as ModelVersion);
         return ((rhs != null) && (Version.Equals(rhs.Version)));
      }

      /// <summary>
      /// Make sure that the comparison will result ascending version number
      /// </summary>
      public int CompareTo(ModelVersion other)
      {
         // A null other sorts first, so this version compares greater.
         if (other == null)
         {
            return 1;
         }
         else
         {
            // Orders by major, then by minor.
            if (Version.Major == other.Version.Major)
            {
               // Equal majors fall back to the minor part: 3.2 against 3.5 gives a negative
               // result, so 3.2 sorts first.
               return Version.Minor.CompareTo(other.Version.Minor);
            }
            else
            {
               return Version.Major.CompareTo(other.Version.Major);
            }
         }
      }
   }
}
