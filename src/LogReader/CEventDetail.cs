/*
 * Maps one audit event read from XML rooted at a "netapp" element, binding each property to a
 * short element name for XmlSerializer. Three more properties without XML attributes follow the
 * mapped ones.
 */
using System;


using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>

    /// desiser to read object

    /// </summary>



    [Serializable()]

    [XmlRootAttribute("netapp")]

    public class CEventDetail

    {

        /// <summary>
        /// Element names must match the incoming XML exactly, because XmlSerializer leaves a
        /// property null when its named element is absent; for example, a &lt;nen&gt; element fills
        /// str_EventName.
        /// </summary>
        [XmlElement("ndt")]

        public string dateTime { get; set; }



        [XmlElement("nen")]

        public string str_EventName { get; set; }



        [XmlElement("nw")]

        public string What { get; set; }



        [XmlElement("ns")]

        public string Status { get; set; }



        [XmlElement("npn")]

        public string ProcessName { get; set; }



        [XmlElement("nop")]

        public string OldPath { get; set; }



        [XmlElement("nnp")]

        public string NewPath { get; set; }



        [XmlElement("nun")]

        public string UserName { get; set; }



        [XmlElement("nos")]

        public string OldSecurity { get; set; }



        [XmlElement("nns")]

        public string NewSecurity { get; set; }



        [XmlElement("nwhe")]

        public string Where { get; set; }



        [XmlElement("nidr")]

        public string bIsDir { get; set; }



        [XmlElement("nise")]

        public string bIsShareEvent { get; set; }



        [XmlElement("niqt")]

        public string bIsQtree { get; set; }

        /// <summary>
        /// These three have no XmlElement attribute, so XmlSerializer maps them by their own
        /// property names; i_RuleActionTypeId stays 0 when its element is missing.
        /// </summary>
        public string strComputer { get; set; }

        public string str_Reason { get; set; }

        public int i_RuleActionTypeId { get; set; }

    }

}
