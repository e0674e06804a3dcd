/*
 * Compares two permission entries for a user and records the differences in this object. The
 * string properties return "" in place of null, so CompareTo can trim, replace and split them
 * without null checks. CompareTo returns true only on a full match; otherwise it returns false
 * and, when user and type match, appends the differing tokens to Added_User_Permission or
 * Removed_User_Permission and may set iNewUserAdded.
 */
using System;


using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;

using System.Linq;



namespace LogReader

{
    public class CUserPermission

    {

        public string File_Attributes

        {

            // Returning "" for null is what lets CompareTo call Trim and Split on every property;
            // the same pattern repeats for each property below.
            get { return _fileAttributes == null ? "" : _fileAttributes; }

            set { _fileAttributes = value; }

        }
        private string _fileAttributes { get; set; }

        public string Permission_Type

        {

            get { return _permissionType == null ? "" : _permissionType; }

            set { _permissionType = value; }

        }
        private string _permissionType { get; set; }

        public string User_Name

        {

            get { return _userName == null ? "" : _userName; }

            set { _userName = value; }

        }
        private string _userName { get; set; }

        public string User_Permission

        {

            get { return _userPermission == null ? "" : _userPermission; }

            set { _userPermission = value; }

        }
        private string _userPermission { get; set; }



        public string Added_User_Permission

        {

            get { return _addedUserPermission == null ? "" : _addedUserPermission; }

            set { _addedUserPermission = value; }

        }

        private string _addedUserPermission { get; set; }



        public string Removed_User_Permission

        {

            get { return _removedUserPermission == null ? "" : _removedUserPermission; }

            set { _removedUserPermission = value; }

        }
        private string _removedUserPermission { get; set; }

        /// <summary>
        /// CompareTo sets this to 2 or 3 only while both change strings are still empty; 3 wins
        /// when tokens differ in both directions.
        /// </summary>
        public int iNewUserAdded { get; set; }



        public bool CompareTo(object obj)

        {

            if (obj == null)

            {

                return false;

            }



            CUserPermission objUserPermission = obj as CUserPermission;

            if (objUserPermission != null)

            {

                // A match that ignores case and outer spaces means nothing changed, so nothing is
                // recorded.
                if (Permission_Type.Trim().Equals(objUserPermission.Permission_Type.Trim(), StringComparison.OrdinalIgnoreCase) &&

                     User_Name.Trim().Equals(objUserPermission.User_Name.Trim(), StringComparison.OrdinalIgnoreCase) &&

                     User_Permission.Trim().Equals(objUserPermission.User_Permission.Trim(), StringComparison.OrdinalIgnoreCase))

                {

                    return true;

                }



                // This test does not trim, so a user or type that differs only by outer spaces
                // goes to the else branch.
                if (User_Name.Equals(objUserPermission.User_Name, StringComparison.OrdinalIgnoreCase) &&

                    Permission_Type.Equals(objUserPermission.Permission_Type, StringComparison.OrdinalIgnoreCase))

                {

                    List<string> ListTrueFalse;

                    List<string> ListFalseTrue;

                    // Both lists strip the label, split on '|' and take set differences with
                    // case-sensitive token matching. For example, this "User Permission
                    // :-Read|Write" against the other's "User Permission :-Read" gives
                    // ListTrueFalse [Write] and an empty ListFalseTrue.
                    ListFalseTrue = objUserPermission.User_Permission.Trim().Replace("User Permission :-", "").Split('|').Distinct().Except(User_Permission.Trim().Replace("User Permission :-", "").Split('|').Distinct()).ToList();

                    ListTrueFalse = User_Permission.Trim().Replace("User Permission :-", "").Split('|').Distinct().Except(objUserPermission.User_Permission.Trim().Replace("User Permission :-", "").Split('|').Distinct()).ToList();



                    // == needs this exact text, including two spaces on each side; were the type
                    // Allow, the example would give Added_User_Permission "|Write". Each call
                    // appends, so repeating a call appends the same tokens again.
                    if (Permission_Type == "  Permission Type :- Deny  ")

                    {

                        for (int iCount = 0; iCount < ListTrueFalse.Count(); iCount++)

                        {

                            Removed_User_Permission += '|' + ListTrueFalse[iCount];

                        }

                    }

                    else if (Permission_Type == "  Permission Type :- Allow  ")

                    {

                        for (int iCount = 0; iCount < ListTrueFalse.Count(); iCount++)

                        {

                            Added_User_Permission += '|' + ListTrueFalse[iCount];

                        }

                    }



                    // Both strings stay empty when the type is neither the exact Deny nor Allow
                    // text, or when ListTrueFalse is empty and no earlier call left text. Tokens
                    // only the other holds then go to Removed, and tokens only this one holds go
                    // to Added.
                    if (Added_User_Permission == "" && Removed_User_Permission == "")

                    {

                        if (ListFalseTrue.Count > 0)

                        {

                            iNewUserAdded = 2;

                            for (int iCount = 0; iCount < ListFalseTrue.Count(); iCount++)

                            {

                                Removed_User_Permission += '|' + ListFalseTrue[iCount];

                            }

                        }



                        if (ListTrueFalse.Count > 0)

                        {

                            iNewUserAdded = 3;

                            for (int iCount = 0; iCount < ListTrueFalse.Count(); iCount++)

                            {

                                Added_User_Permission += '|' + ListTrueFalse[iCount];

                            }

                        }

                    }



                    return false;

                }

                else

                {

                    // This find the cas where all permission is removed true to false

                    if (Permission_Type == "  Permission Type :- Deny  " && Removed_User_Permission == "")

                    {

                        // For a Deny entry whose user or type differs, the whole permission text,
                        // label included, becomes the removed value unless something is already
                        // recorded.
                        Removed_User_Permission = User_Permission;

                    }

                    return false;

                }

            }



            // A non-null argument of another type throws ArgumentException instead of returning
            // false.
            throw new ArgumentException("Object is not a Temperature");

        }



    }

}
