/*
 * Holds one share's properties as strings: its name, path, CIFS server and vserver, ACL,
 * connection limit, offline files mode and property sets. Numeric values such as
 * max_connections_per_share therefore stay as text.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    public class CShareInfo

    {

        public string acl { get; set; }

        public string cifs_server { get; set; }

        public string max_connections_per_share { get; set; }

        public string offline_files_mode { get; set; }

        public string path { get; set; }

        public string share_name { get; set; }

        public string share_properties { get; set; }

        public string cifs_share_properties { get; set; }

        public string symlink_properties { get; set; }

        public string vscan_fileop_profile { get; set; }

        public string vserver { get; set; }

    }

}
