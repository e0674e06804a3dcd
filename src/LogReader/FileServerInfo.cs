using System;

using System.Collections.Generic;



namespace LogReader

{

    public class FileServerInfo

    {

        /// <summary>
        /// Backing field for bIsManagementAccess. A new instance reports management access until
        /// something sets it to false.
        /// </summary>
        private bool bIsmanagementAccess = true;



        /// <summary>
        /// ThreadRunning defaults to true, so new FileServerInfo() describes a running thread
        /// unless false is passed.
        /// </summary>
        public FileServerInfo(bool bThreadRunning = true)

        {

            this.ThreadRunning = bThreadRunning;

        }

        /// <summary>
        /// Sets ThreadRunning to whatever is passed and returns it. Despite the name, the flag only
        /// drops when false is passed.
        /// </summary>
        public bool StopThread(bool bThreadRunning)

        {

            ThreadRunning = bThreadRunning;

            return ThreadRunning;

        }

        /// <summary>
        /// Stores the passed value in bServiceRunning and returns the value now held.
        /// </summary>
        public bool bServRestart(bool bSerRunn)

        {

            bServiceRunning = bSerRunn;

            return bServiceRunning;

        }

        private ThreadStatus m_ThreadStatus { get; set; }

        /// <summary>
        /// Returns the stored status. With nothing assigned, it is the default value of
        /// ThreadStatus.
        /// </summary>
        public ThreadStatus CurrentStatus()

        {

            return m_ThreadStatus;

        }

        /// <summary>

        /// Attribure: Is the thread running or not flag

        /// </summary>

        public bool ThreadRunning { get; set; }



        /// <summary>

        /// Attribure: Bool flag whether the logserivce is running or not

        /// </summary>

        public bool bServiceRunning { get; set; }



        /// <summary>

        /// Attribure: File server added for Watch

        /// </summary>

        public string AddedFileServerName { get; set; }



        /// <summary>

        /// Attribure: File Server IP Address or Name 

        /// </summary>

        public string FileServerIPOrName { get; set; }



        /// <summary>

        /// Attribure: OperatingSystem for curent File Server

        /// </summary>

        public OperatingSystem ServerOperatingSystem { get; set; }



        public string DomainName { get; set; }



        public string DomainUserName { get; set; }



        public string  DomainPassword { get; set; }
        public string vsadmin {  get; set; }

        public string vsAdminPass {  get; set; }



        /// <summary>

        /// Attribure: Volume which was selected on File Server

        /// </summary>

        public string LogVolumeName { get; set; }



        /// <summary>

        /// Attribure: Aggregate which was selected on File Server

        /// </summary>

        public string AggregateName { get; set; }



        /// <summary>

        /// Attribure: It will store Dlls current path

        /// </summary>

        public string DllCurrentPath { get; set; }



        /// <summary>

        /// Attribure: Flag for scanning member's security and send IMS

        /// </summary>

        public bool bScanAllSecurity { get; set; }



        /// <summary>

        /// Attribure: Flag for File Server Auditind

        /// </summary>

        public bool bEnableAuditing { get; set; }



        /// <summary>

        /// Attribure: A flag for checking all thread running or not

        /// </summary>

        public bool bAllThreadRunning { get; set; }



        /// <summary>

        /// Attribure: Implement for NetApp Consoliodate or All Volume or Individual Way

        /// </summary>

        public Enum_Config_Mode NetAppConfigMode { get; set; }



        /// <summary>

        /// Attribure: Path of the error log file

        /// </summary>

        public string str_ErrorFilePath { get; set; }



        /// <summary>

        /// Attribure: Is Write flag Enabled or not?

        /// </summary>

        public bool bIsWriteDevLog { get; set; }



        /// <summary>

        /// Attribure: Store NETAPP Version

        /// </summary>

        public int iNetAppVersion { get; set; }



        /// <summary>

        /// Attribure: Have Volume Path or Not?

        /// </summary>

        public bool bHaveVolumePath { get; set; }



        public bool bIs8_3_Below { get; set; }



        /// <summary>

        /// Attribure: Have Share List allready exist or not

        /// </summary>

        public List<string> pShareList { get; set; }



        /// <summary>

        /// Attribure: Opration Name for EventLog

        /// </summary>

        public string Opration_Name { get; set; }



        /// <summary>
        /// Null until a caller assigns it; nothing in this class creates one.
        /// </summary>
        public CSQLCredentialDetail ObjSQLCredentialDetail { get; set; }



        /// <summary>
        /// Uses an explicit backing field so this flag starts out true, while every auto-property
        /// around it starts out false.
        /// </summary>
        public bool bIsManagementAccess
        {

            get
            {

                return bIsmanagementAccess;

            }

            set
            {

                bIsmanagementAccess = value;

            }

        }





        public bool bIsLeastPrivilegeUser { get; set; }



        public string NetAppFullVersion { get; set; }



        public bool bDataDump { get; set; }

        public bool bSkipEventLog { get; set; }
    }

    /// <summary>
    /// Plain holder for the SQL connection and table names. No defaults or checks are applied here.
    /// </summary>
    public class CSQLCredentialDetail

    {

        public string SQLServerIP { get; set; }

        public string SQLUserName { get; set; }

        public string SQLPassword { get; set; }

        public string SQLDataBaseName { get; set; }

        public string SecurityTableName { get; set; }

        public string MainTableName { get; set; }

        public bool bWindowsSecurity { get; set; }
    }
}
