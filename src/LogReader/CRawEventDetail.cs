/*
 * Holds one audit event as flat text fields: time, user, item name and type, old and new path,
 * event and result, process, client IP, write offsets, old and new permissions and a handle ID.
 */
using System;


using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    public class CRawEventDetail

    {

        public string CreatedateTime { get; set; }

        public string UserName { get; set; }

        public string ItemName { get; set; }

        public string OldPath { get; set; }

        public string NewPath { get; set; }

        public string EventName { get; set; }

        public string Result { get; set; }

        public string ProcessName { get; set; }



        public string IP { get; set; }



        public string ItemType { get; set; }

        public string Attribute { get; set; }

        public string WriteOffSet { get; set; }

        public string WriteOnSet { get; set; }

        public string DesiserAttribute { get; set; }

        public string OldPermission { get; set; }

        public string NewPermission { get; set; }



        public string HandleID { get; set; }

        /// <summary>
        /// Unlike every other field here, bIsQtree is a bool, whereas CEventDetail and
        /// CABCEventDetail keep the same flag as a string.
        /// </summary>
        public bool bIsQtree { get; set; }

        public string InformationSet { get; set; }

    }

}
