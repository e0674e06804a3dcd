using System;

using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>
    /// Security snapshot for one path. ObjSecurityDetail starts null. This bIsFolder and the one
    /// inside ObjSecurityDetail are set separately, so nothing keeps them equal.
    /// </summary>
    public class CPermissionDetail

    {

        /// <summary>

        /// Attribute: Flag for Is this for File or Folder

        /// </summary>

        public bool bIsFolder { get; set; }

        

        /// <summary>

        /// Attribute: Full File or Folder Path

        /// </summary>

        public string FileOrFolderPath { get; set; }



        /// <summary>

        /// Attribute: Object of CSecurityDetail for Security Properties of this File or Folder

        /// </summary>

        public CSecurityDetail ObjSecurityDetail { get; set; }



        /// <summary>

        /// Attribute: If 'true' then this Item need to Insert into Database 

        /// </summary>

        public bool bIsSecurityInsert { get; set; }
    }
}
