using System;

using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    /// <summary>
    /// Owner and pUserPermDetail start null, and bIsFolder starts false.
    /// </summary>
    public class CSecurityDetail

    {

        /// <summary>

        /// Attribure: Owner

        /// </summary>

        public string Owner { get; set; }



        /// <summary>

        /// Attribure: User and Permission Details List

        /// </summary>

        public List<CUserPermDetail> pUserPermDetail { get; set; }

        /// <summary>
        /// These are value types, so an unset time reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime LastModifiedDateTime { get; set; }

        public DateTime LastAccessDateTime { get; set; }

        public DateTime CreationDateTime { get; set; }



        /// <summary>

        /// Attribure: Flag for Security is of a File or a Folder

        /// </summary>

        public bool bIsFolder { get; set; }

    }

}
