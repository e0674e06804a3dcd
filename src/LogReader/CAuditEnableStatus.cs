using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;





namespace LogReader

{
    /// <summary>
    /// Result of one share's audit enable request. bIsSuccess stays false until set.
    /// </summary>
    public class CAuditEnableStatus

    {

        /// <summary>

        /// sharepath

        /// </summary>

        public string str_SharePath { get; set; }

        /// <summary>

        /// is success flag

        /// </summary>

        public bool bIsSuccess { get; set; }

        /// <summary>

        /// error string

        /// </summary>

        public string str_Error { get; set; }



        /// <summary>
        /// Stored as a string.
        /// </summary>
        public string lVolCreationTime { get; set; }

    }

}
