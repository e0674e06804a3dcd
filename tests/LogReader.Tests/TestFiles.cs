using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogReader.Tests
{
    /// <summary>
    /// Files the tests write: Sett.ndr rules, filer folders
    /// </summary>
    static class TestFiles
    {
        /// <summary>
        /// One rule: USER's File_Event list (included), in the directory list DIRECTORY (or the default list when null), rule id 7
        /// </summary>
        public static string Rules(string strUser, string strDirectory, params string[] strEvents)
        {
            // Null gives the default list with no Directory entries, which the tests expect to
            // pass any path.
            string strDirectories = strDirectory == null
                ? "<List_Name>Default Directory List</List_Name><Exclude_Include>1</Exclude_Include>"
                : "<List_Name>Finance</List_Name><Exclude_Include>1</Exclude_Include><Directory>" + strDirectory + "</Directory>";
            string strEventList = "";
            foreach (string strEvent in strEvents)
            {
                // Each event is listed for files and for folders, so folder events such as a
                // folder create pass too.
                strEventList += "<File_Event>" + strEvent + "</File_Event><Folder_Event>" + strEvent + "</Folder_Event>";
            }
            // Tests replace User_Identity 1 or expect Rule_Id 7 in the records. The user always
            // gets the CORP domain.
            return "<Rules_Data><Rule><User_Type>0</User_Type><Policy_Type>0</Policy_Type><User_Policy>" +
                "<Users>CORP\\" + strUser + "</Users><Policy_Name>Finance watch</Policy_Name><Rule_Id>7</Rule_Id><User_Identity>1</User_Identity>" +
                "<Policy_Rule><Rule_Name>Finance</Rule_Name>" +
                "<Monitor_Time><List_Name>Default Monitoring Time List</List_Name></Monitor_Time>" +
                "<Directories>" + strDirectories + "</Directories>" +
                "<File_Name><List_Name>Default File Name List</List_Name><Exclude_Include>1</Exclude_Include></File_Name>" +
                "<Events><List_Name>Finance events</List_Name><Exclude_Include>1</Exclude_Include>" + strEventList + "</Events>" +
                "</Policy_Rule></User_Policy></Rule></Rules_Data>";
        }

        /// <summary>
        /// A new empty folder
        /// </summary>
        public static string NewFolder(string strPath)
        {
            // Deletes recursively. Tests reuse fixed folders under the temp path and at the root,
            // which is why parallel test runs are turned off for the assembly.
            if (Directory.Exists(strPath))
            {
                Directory.Delete(strPath, true);
            }
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        /// <summary>
        /// The agent's folder (DllCurrentPath) for the filer ADDRESS, and the filer's folder with its log volume c$/auditlog
        /// </summary>
        public static string NetAppAgent(string strAddress)
        {
            // The filer's files live at the root under its address. The log files are written to
            // c$/auditlog.
            NewFolder("/" + strAddress);
            Directory.CreateDirectory("/" + strAddress + "/c$/auditlog");
            // Agent folders share one temp parent, with one folder per address, so tests using
            // different addresses do not clash.
            return NewFolder(Path.Combine(Path.GetTempPath(), "agent-tests", strAddress));
        }

        /// <summary>
        /// Runs StartAudit for the NetApp filer and returns the records the console received (COUNT of them, or
        /// those within 30 seconds), sorted: TrackChanges writes them in parallel
        /// </summary>
        public static List<string> NetAppRecords(FileServerInfo objServer, int iRecords)
        {
            using (Listener objListener = new Listener(objServer.DllCurrentPath))
            {
                LinuxParser objParser = new LinuxParser(objServer, new ErrorDetail());
                objParser.StartAudit();
                List<string> pRecords = objListener.WaitFor("Record: ", iRecords, 30);
                // Sorted ordinally because records arrive in parallel. The timestamp leads each
                // line after the prefix, so the order follows time, then path.
                pRecords.Sort(StringComparer.Ordinal);
                objParser.StopThread(false);
                objParser.StopInstance(true);
                return pRecords;
            }
        }

        /// <summary>
        /// FileServerInfo of a NetApp filer without management access, auditing c$\auditlog, as the host fills it
        /// </summary>
        public static FileServerInfo NetAppServer(string strAddress, string strAgentFolder)
        {
            FileServerInfo objServer = Server(strAddress, strAgentFolder, "filer", OperatingSystem.NetApp, "auditlog", "secret");
            // Without management access, the shares come from the ShareInfo.txt that the test
            // writes.
            objServer.bIsManagementAccess = false;
            objServer.NetAppFullVersion = "NetApp Release 9.1: Tue Feb 28 05:27:18 UTC 2017";
            objServer.vsadmin = "vsadmin";
            objServer.vsAdminPass = "secret";
            objServer.AggregateName = "aggr1";
            return objServer;
        }

        /// <summary>
        /// FileServerInfo of a Linux file server with its agent share LFSAgent, as the host fills it
        /// </summary>
        public static FileServerInfo LinuxServer(string strAddress, string strAgentFolder, string strPassword)
        {
            return Server(strAddress, strAgentFolder, "linux", OperatingSystem.Linux, "LFSAgent", strPassword);
        }

        /// <summary>
        /// FileServerInfo of a server the agent audits with StartAudit through the share VOLUME, logging on as CORP\agent
        /// </summary>
        private static FileServerInfo Server(string strAddress, string strAgentFolder, string strAddedName, OperatingSystem eSystem, string strVolume, string strPassword)
        {
            FileServerInfo objServer = new FileServerInfo();
            objServer.FileServerIPOrName = strAddress;
            objServer.AddedFileServerName = strAddedName;
            objServer.ServerOperatingSystem = eSystem;
            objServer.Opration_Name = "StartAudit";
            objServer.LogVolumeName = strVolume;
            objServer.DomainName = "CORP";
            objServer.DomainUserName = "CORP\\agent";
            objServer.DomainPassword = strPassword;
            objServer.DllCurrentPath = strAgentFolder;
            objServer.ObjSQLCredentialDetail = new CSQLCredentialDetail();
            return objServer;
        }

        /// <summary>
        /// An ONTAP audit log of the events
        /// </summary>
        public static string AuditLog(params string[] strEvents)
        {
            // One event per line inside a root element carrying the audit log namespace.
            return "<Events xmlns=\"http://www.netapp.com/schemas/ONTAP/2007/AuditLog\">\n" + string.Join("\n", strEvents) + "\n</Events>\n";
        }

        /// <summary>
        /// A file event of USER on OBJECT (ONTAP form "(volume);/path") at 2026-12-01 10:00:SECOND UTC
        /// </summary>
        public static string AuditEvent(string strEventName, string strUser, string strObject, int iSecond, string strHandleId, string strExtraData)
        {
            // Every event has the same EventID and the CORP domain, so the record's user reads
            // CORP\USER.
            return "<Event><System><Provider Name=\"NetApp-Security-Auditing\"/><EventID>4663</EventID><EventName>" + strEventName + "</EventName>" +
                "<Version>1</Version><Source>CIFS</Source><Level>0</Level><Opcode>0</Opcode><Keywords>0x8020000000000000</Keywords>" +
                "<Result>Audit Success</Result><TimeCreated SystemTime=\"2026-12-01T10:00:" + iSecond.ToString("00") + ".000Z\"/>" +
                "<Correlation/><Channel>Security</Channel><Computer>vs1</Computer><Security/></System><EventData>" +
                "<Data Name=\"SubjectIP\" IPVersion=\"4\">127.0.0.50</Data><Data Name=\"SubjectUserSid\">S-1-5-21-1001</Data>" +
                "<Data Name=\"SubjectDomainName\">CORP</Data><Data Name=\"SubjectUserName\">" + strUser + "</Data>" +
                "<Data Name=\"ObjectServer\">Security</Data><Data Name=\"ObjectType\">File</Data><Data Name=\"HandleID\">" + strHandleId + "</Data>" +
                "<Data Name=\"ObjectName\">" + strObject + "</Data>" + strExtraData + "</EventData></Event>";
        }

        public static string WriteEvent(string strUser, string strObject, int iSecond)
        {
            // Write Data in the desired access is expected to give a modify record, MDZ.
            return AuditEvent("Write Object", strUser, strObject, iSecond, "00000000000401;00;00000060;0a3b8f2e",
                "<Data Name=\"AccessList\">%%4417 </Data><Data Name=\"DesiredAccess\">Write Data; Add File; </Data>");
        }

        public static string CreateEvent(string strUser, string strObject, int iSecond)
        {
            // The Create and Fail if exists attributes are expected to give a create record, CRZ.
            // Its handle ID differs from WriteEvent's.
            return AuditEvent("Open Object", strUser, strObject, iSecond, "00000000000402;00;00000061;0a3b8000",
                "<Data Name=\"DesiredAccess\">Read Data; List Directory; Write Data; Add File; Append Data; Read Attributes; Write Attributes; </Data>" +
                "<Data Name=\"Attributes\">Set Attributes; Create; Fail if exists; Open a non-directory; </Data>");
        }

        /// <summary>
        /// The filer stand-in's description file
        /// </summary>
        public static void Filer(string strAddress, string strVersion, string strBody)
        {
            NewFolder("/" + strAddress);
            // Wipes the address folder first, so any folder made earlier for that address must be
            // made again afterwards.
            File.WriteAllText("/" + strAddress + "/ontap.xml", "<filer version=\"" + strVersion + "\" user=\"vsadmin\" password=\"secret\">" + strBody + "</filer>");
        }
    }
}
