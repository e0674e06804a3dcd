/*
 * Gathers one Linux audit event under its ID and time: one syscall record, a list of path records
 * and one working-directory record, plus a flag saying whether the event is complete.
 */
using System.Net.Sockets;




using System.Runtime.Serialization.Formatters.Binary;


using System.Xml.Serialization;


using System.Collections.Generic;



namespace LogReader

{
    public class CLinuxEventDetail

    {

        public bool bIsCompleteEvent { get; set; }

        public string EventID { get; set; }
        public string EventDateTime { get; set; }

        public CSYSCALL SysCall { get; set; }

        public List<CPATH> pPath { get; set; }

        public CCWD Cwd { get; set; }
    }
}
