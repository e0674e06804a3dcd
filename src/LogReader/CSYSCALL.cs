/*
 * CSYSCALL, CPATH and CCWD share one shape: each is a list of FieldValuePair entries, and each
 * entry pairs a field name with its text value. CLinuxEventDetail holds one CSYSCALL, a list of
 * CPATH and one CCWD.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    public class FieldValuePair

    {

        public string strFieldName { get; set; }

        public string strValue { get; set; }

    }



    public class CSYSCALL

    {

        public List<FieldValuePair> pFieldValuePair { get; set; }

    }



    public class CPATH

    {

        public List<FieldValuePair> pFieldValuePair { get; set; }

    }



    public class CCWD

    {

        public List<FieldValuePair> pFieldValuePair { get; set; }

    }

}
