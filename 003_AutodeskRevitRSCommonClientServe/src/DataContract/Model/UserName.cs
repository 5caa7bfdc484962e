/*
 * Case-insensitive user name value, limited to 255 characters, in which an empty string means no
 * user. It serializes to a length-prefixed binary form and reads that form back. It is comparable
 * and cloneable, and it converts implicitly to string.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
   [DataContract(Name = "UserName", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class UserName : ISerializableData, IComparable<UserName>, ICloneable
   {
      /// <summary>
      /// The constructors and deserialize always set this to a string, which is empty for no user.
      /// </summary>
      [DataMember(Name = "Name")]
      private String mName;

      public UserName()
      {
         mName = (String.Copy(String.Empty));
      }

      public UserName(String name)
      {
         if (name == null)
            throw new ArgumentNullException("name");
         // The cap keeps the length within the single byte that serialize writes as its prefix.
         if (name.Length > 255)
            throw new ArgumentException("name length exceeds 255");
         mName = String.Copy(name);
      }

      public UserName(UserName other)
         : this(other.mName)
      {
      }

      public String asString()
      {
         return (mName);
      }

      public static implicit operator string(UserName userName)
      {
         return (userName.asString());
      }

      public override String ToString()
      {
         if (String.IsNullOrEmpty(mName))
            return ("NoOne");
         return (mName);
      }

      /// <summary>
      /// Counts one prefix byte plus the name's byte count in the given encoding, so an empty name
      /// costs only the prefix: 1 for no user.
      /// </summary>
      public int serializationByteCount(Encoding encoding)
      {
         // Length in characters appears first
         return (1 + (String.IsNullOrEmpty(mName) ? 0 : encoding.GetByteCount(mName)));
      }

      public bool isNoOne()
      {
         return (String.IsNullOrEmpty(mName));
      }

      public void serialize(BinaryWriter writer)
      {
         if (isNoOne())
         {
            // A lone zero length byte marks no user, and deserialize reads it back as the empty
            // name.
            writer.Write((byte)0);
            return;
         }

         // Serialize name in .net native unsigned 2 bytes per char encoding
         // Prepend name by name length in characters (1*255 bytes)
         global::System.Diagnostics.Debug.Assert((mName.Length.Equals(mName.ToCharArray().Length)));
         writer.Write((byte)mName.Length);
         writer.Write(mName.ToCharArray());
      }

      public void deserialize(BinaryReader reader)
      {
         byte nameLength = reader.ReadByte();
         if (nameLength > 0)
         {
            // Reads two bytes per character as UTF-16 little-endian. A prefix of 3 asks for 6
            // bytes and should yield 3 chars; a short read gives fewer chars and throws
            // EndOfStreamException.
            byte[] nameBuffer = reader.ReadBytes(2 * nameLength);
            Char[] nameChars = Encoding.Unicode.GetChars(nameBuffer);
            if (nameChars == null || nameChars.Length != nameLength)
               throw new EndOfStreamException();

            // Despite the efficiency of the char array directly passed to the constructor, we don't assume its immutability and prefer _FULL encapsulation_ 
            mName = new String(nameChars);
         }
         else
         {
            mName = String.Copy(String.Empty);
         }
      }

      public int CompareTo(UserName other)
      {
         if ((object)other == null)
            return (1);
         // The lower-cased comparison makes Bob and bob compare as 0. A null other returns 1, so
         // null sorts before any name.
         return (mName.ToLower().CompareTo(other.mName.ToLower()));
      }

      public override bool Equals(Object obj)
      {
         UserName other = obj as UserName;
         // Equality ignores case under the current culture, matching GetHashCode, which hashes the
         // lower-cased name so that equal names share a hash.
         return (((object)other == null) ? false : mName.Equals(other.mName, StringComparison.CurrentCultureIgnoreCase));
      }

      public static bool operator ==(UserName lhs, UserName rhs)
      {
         // Handles a null left side: two nulls are equal, and one null against a name is not.
         if ((object)lhs != null)
            return (lhs.Equals(rhs));
         return ((object)rhs == null);
      }

      public static bool operator !=(UserName lhs, UserName rhs)
      {
         if ((object)lhs != null)
            return (!lhs.Equals(rhs));
         return ((object)rhs != null);
      }

      public override Int32 GetHashCode()
      {
         return (mName.ToLower().GetHashCode());
      }

      public Object Clone()
      {
         return (new UserName(this));
      }
   };
}
