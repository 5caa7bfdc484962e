using System;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   /// <summary>
   ///   Represents Major and Minor version numbers.
   /// </summary>
   /// 
   [DataContract(Name = "VersionNumber", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class VersionNumber : IComparable<VersionNumber>
   {
      /// <summary>
      /// A single version number goes into Minor, with Major left at -1.
      /// </summary>
      public VersionNumber(int version)
         : this(-1, version)
      {
         // Empty.
      }

      public VersionNumber(int major, int minor)
      {
         Major = major;
         Minor = minor;
      }

      public VersionNumber()
         : this(-1, -1)
      {
         // Empty.
      }

      [DataMember(Name = "Major")]
      public int Major {get; set; }

      [DataMember(Name = "Minor")]
      public int Minor {get; set; }

      public int Version
      {
         get { return Minor; }
      }

      /// <summary>
      /// Only the default pair (-1, -1) counts as invalid.
      /// </summary>
      public bool isValid()
      {
         return (Major != -1 || Minor != -1);
      }

      public override string ToString()
      {
         return String.Format("Major:{0}, Minor:{1}", new object[] { Major, Minor });
      }

      public override bool Equals(object obj)
      {
         VersionNumber other = obj as VersionNumber;

         return ((other != null) && (Major == other.Major) && (Minor == other.Minor));
      }

      public override int GetHashCode()
      {
         // Despite being in 'unchecked' context by default, C#  specification speaks only about the overflow-checked behavior; non-checked is implementation defined
         unchecked
         {
            // For example Major 2, Minor 5 hashes to 71.
            return (Major * 33 + Minor);
         }
      }

      /// <summary>
      ///   Compares the major version numbers first, then the minor version numbers
      /// </summary>
      /// 
      /// <param name="other"> - right hand side </param>
      /// <returns> 
      ///   value &lt; 0 : if lhs is smaller
      ///   value == 0 : if lhs and rhs are the same
      ///   value &gt; 0 : if lhs is larger
      /// </returns>
      public int CompareTo(VersionNumber other)
      {
         if (other == null)
            return (1);

         if (Major == other.Major)
            return (Minor.CompareTo(other.Minor));

         return (Major.CompareTo(other.Major));
      }
   }

}
