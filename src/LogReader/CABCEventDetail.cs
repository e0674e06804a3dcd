/*
 * Holds the fields of one file audit event as plain strings. It uses the same property names as
 * CEventDetail but has no XML element mappings, so flags such as bIsDir, bIsShareEvent and
 * bIsQtree are text, not booleans.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;



namespace LogReader
{
    public class CABCEventDetail
    {
        public string dateTime { get; set; }
        public string str_EventName { get; set; }
        public string What { get; set; }
        public string Status { get; set; }
        public string ProcessName { get; set; }
        public string OldPath { get; set; }
        public string NewPath { get; set; }
        public string UserName { get; set; }
        public string OldSecurity { get; set; }
        public string NewSecurity { get; set; }
        public string Where { get; set; }
        public string bIsDir { get; set; }
        public string bIsShareEvent { get; set; }
        public string bIsQtree { get; set; }
    }
}
