/*
 * Two settings holders. CCommSett keeps a named communication setup: a list of IPs, plus an IP
 * count, port and duplicate time slot that are all kept as strings. CSysInfo keeps the local
 * domain, computer name and IP.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    public class CCommSett

    {
        public string str_NAME { get; set; }

        public string str_IPCOUNT { get; set; }

        public List<string> List_IP { get; set; }

        public string str_PORT { get; set; }

        public string str_DUPLICATE_TIME_SLOT { get; set; }

        public string str_RENAME_PATTERN { get; set; }

        public string str_LocalIP { get; set; }
    }



    public class CSysInfo

    {
        public string str_DomainName { get; set; }

        public string str_ComputerName { get; set; }

        public string str_IP { get; set; }
    }
}
