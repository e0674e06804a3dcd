/*
 * Describes one share on a volume: the volume path, share name and full path, junction details,
 * handle ID, auditing and security-scan flags, the volume creation time as text, and a list of
 * further share names.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    public class NetAppShare

    {

        public string strNetAppVolPath { get; set; }

        public string strNetAppShareName { get; set; }

        public string strNetAppShareFullPath { get; set; }

        public bool bHaveVolumePath { get; set; }

        public string junction_path { get; set; }

        public string JunctionName { get; set; }

        public string strNetAppShareHandleID { get; set; }

        public bool bIsEnableSecurityTabAuditing { get; set; }

        public bool bIsScanSecurity { get; set; }

        public List<string> pMultiShare { get; set; }



        public string lVolCreationTime { get; set; }
    }
}
