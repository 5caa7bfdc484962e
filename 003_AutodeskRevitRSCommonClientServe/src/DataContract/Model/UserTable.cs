using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{

   /// <summary>
   ///   Describes a table of unique user names and corresponding indexes (ids).
   ///   Each index/id points to a corresponding _name_ in this index table.
   ///   this class is designed to facilitate best semantical correspondence with the C++ RsUserTable.
   /// </summary>
   [DataContract(Name = "UserTable", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.Model")]
   public class UserTable : ISerializableData
   {
      /// <summary>
      ///   Mapping from index (id) to UserName.
      /// </summary>
      [DataMember(Name = "IdToNameList")]
      private List<UserName> mIdToNameList;


      public UserTable()
      {
         mIdToNameList = new List<UserName>();
      }

      public UserTable(UserTable other)
      {
         mIdToNameList = new List<UserName>(other.mIdToNameList);
      }

      public int clear()
      {
         int count = mIdToNameList.Count;
         mIdToNameList.Clear();
         return (count);
      }

      public int Size
      {
         get { return (mIdToNameList.Count); }
      }

      /// <summary>
      /// The returned array is in id order: element i is the name with id i.
      /// </summary>
      public UserName[] getAllNames()
      {
         return (mIdToNameList.ToArray());
      }

      /// <summary>
      ///   This companion index table is called users table - i.e. it's users in the assumed index sense.
      /// </summary>
      public bool has(UserId userId)
      {
         if ((object)userId == null)
            throw new ArgumentNullException("userId");
         if (!userId.isValid())
            throw new global::System.ArithmeticException();

         // Ids are list positions, so any valid id below Size is present.
         return (userId.asShort() < mIdToNameList.Count);
      }

      public bool has(UserName userName)
      {
         if ((object)userName == null)
            throw new ArgumentNullException("userName");
         if (userName.isNoOne()) // Naming convention for names is quite clear in 2014: the name can not be emptied string
            throw new ArgumentException("userName is null or empty");

         return (mIdToNameList.Contains(userName));
      }

      public bool getName(UserId userId, out UserName userName)
      {
         if ((object)userId == null)
            throw new ArgumentNullException("userId");
         if (!userId.isValid())
            throw new ArgumentException("userId is not valid");

         userName = null;
         // A missing id gives false with a null name rather than throwing.
         if (userId.asShort() >= mIdToNameList.Count) // C++ int is 32 bit on 64 bit platform; int -> short explicit conversion may OVERFLOW here
            return (false);

         // Returns a copy so the caller cannot share the stored instance.
         userName = new UserName(mIdToNameList[userId.asShort()]);
         return (true);
      }

      public bool getId(UserName userName, out UserId userId)
      {
         if ((object)userName == null)
            throw new ArgumentNullException("userName");
         if (userName.isNoOne()) // Naming convention for names is quite clear in 2014: the name can not be emptied string
            throw new ArgumentException("userName is null or empty");

         int index = mIdToNameList.IndexOf(userName);
         if (index == -1)
         {      // IndexOf returns '-1' for not found objects
            userId = UserId.Unassigned;

            return (false);
         }

         // The index is narrowed to short; tables are expected to stay within the short range.
         userId = new UserId((short)(index));
         return (true);
      }

      /// <summary>
      /// Adding an existing name (case-insensitively) returns its current id instead of adding a
      /// duplicate, so ids stay unique per name.
      /// </summary>
      public UserId addName(UserName userName)
      {
         if ((object)userName == null)
            throw new ArgumentNullException("userName");
         if (userName.isNoOne()) // Naming convention for names is quite clear in 2014: the name can not be emptied string
            throw new ArgumentException("userName is null or empty");

         UserId id = UserId.Unassigned;
         if (mIdToNameList.Contains(userName))
         {
            getId(userName, out id);
            return (id);
         }

         int index = mIdToNameList.Count;
         mIdToNameList.Add(userName);
         id = new UserId((short)(index));
         return (id);
      }

      /// <summary>
      /// Names are written in id order and followed by an empty name as the end marker; the order
      /// matters because ids are positions.
      /// </summary>
      public void serialize(BinaryWriter writer)
      {
         UserName emptyName = new UserName();
         for (int i = 0; i < mIdToNameList.Count; i++)
         {
            mIdToNameList[i].serialize(writer);
         }

         emptyName.serialize(writer);
      }

      /// <summary>
      /// Reading replaces the current contents and stops at the first empty name; a stream without
      /// that marker reads until it ends.
      /// </summary>
      public void deserialize(BinaryReader reader)
      {
         UserName emptyName = new UserName();

         clear(); // Actually 'assign' semantics even if not specified
         UserName deserName = null;
         while (true)
         {
            deserName = new UserName();
            deserName.deserialize(reader);
            if (emptyName.Equals(deserName))
               break;

            // A repeated name in the stream is merged, so later names shift down to lower ids.
            addName(deserName);
         }
      }
   }
}
