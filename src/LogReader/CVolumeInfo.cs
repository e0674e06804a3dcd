/*
 * Describes one volume with every attribute kept as text: the names and UUIDs of the volume, its
 * aggregate and owning vserver, its identifiers, junction path, node, style, type and state.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    public class CVolumeInfo

    {

        public string comment { get; set; }

        public string containing_aggregate_name { get; set; }

        public string containing_aggregate_uuid { get; set; }

        public string creation_time { get; set; }

        public string dsid { get; set; }

        public string fsid { get; set; }

        public string instance_uuid { get; set; }

        public string junction_path { get; set; }

        public string msid { get; set; }

        public string name { get; set; }

        public string name_ordinal { get; set; }

        public string node { get; set; }

        public string owning_vserver_name { get; set; }

        public string owning_vserver_uuid { get; set; }

        public string provenance_uuid { get; set; }

        public string style { get; set; }

        public string type { get; set; }

        public string uuid { get; set; }
        public string state { get; set; }
        /// <summary>
        /// size and size_available are strings, so any arithmetic on them needs parsing first;
        /// creation_time is likewise text.
        /// </summary>
        public string size { get; set; }
        public string size_available { get; set; }
    }
}
