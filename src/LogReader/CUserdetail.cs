using System;

using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>
    /// Identity and inheritance settings of one access entry, all as strings. IsInherited is text,
    /// not bool, so compare it as text.
    /// </summary>
    public class CUserdetail

    {

        /// <summary>

        /// Attribute - A User's User Name associated with File or Folder

        /// </summary>

        public string IdentityReference { get; set; }



        /// <summary>

        /// Attribute - Inheritance Flags (like; ObjectInherit, ContainerInherit) for both file or folder

        /// </summary>


        public string InheritanceFlags { get; set; }



        /// <summary>

        /// Attribute - Is this User has got inheritance right for this File or Folder

        /// </summary>

        public string IsInherited { get; set; }



        /// <summary>

        /// Attribute - Propagation Flags(like; NoPropagateInherit) for both file or folder

        /// </summary>
        public string PropagationFlags { get; set; }
    }
}
