using System;


using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>
    /// Audit settings for one volume. A new instance holds null names, bIsEnable false and
    /// iLogFileSize zero until each is assigned.
    /// </summary>
    public class CAuditConfigDetail

    {

        /// <summary>

        /// Attribute volume name

        /// </summary>

        public string str_VolumeName { get; set; }

        /// <summary>

        /// Attribute log event format

        /// </summary>

        public string str_EventFormat { get; set; }

        /// <summary>

        /// Attribute is enabled logging

        /// </summary>

        public bool bIsEnable { get; set; }

        /// <summary>

        /// Attribute log file size

        /// </summary>

        public int iLogFileSize { get; set; }

        /// <summary>

        /// Attribute vserver name

        /// </summary>

        public string str_VserverName { get; set; }





    }

}
