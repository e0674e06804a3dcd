/*
 * Describes one file or folder by name and path, with bIsFile telling which, and carries its
 * security detail as a CSecurityDetail.
 */
using System.IO;

using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    public class CItemDetail

    {
        public string Name { get; set; }


        public string Path { get; set; }


        public bool bIsFile { get; set; }

        public CSecurityDetail ObjCSecurityDetail { get; set; }
    }
}
