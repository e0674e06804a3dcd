using System;

using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>
    /// One access entry for a user. UserDetail starts null, and the permission, control type and
    /// attributes are held as text, not enums.
    /// </summary>
    public class CUserPermDetail

    {

        /// <summary>

        /// Attribure: A User's User Details (Name, InheritanceFlags, IsInherited, PropagationFlags) associated with File or Folder

        /// </summary>

        public CUserdetail UserDetail { get; set; }



        /// <summary>

        /// Attribure: A User's Permission (Read, Write, No Access etc.) associated with File or Folder

        /// </summary>

        public string PermissionDetail { get; set; }



        /// <summary>

        /// Attribure: Access Control Type (like; Allow, Deny) associated with File or Folder

        /// </summary>

        public string AccessControlType { get; set; }



        public string FileAttributes { get; set; }
    }
}
