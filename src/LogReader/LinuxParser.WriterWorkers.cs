/*
 * Turns Linux audit event records, taken from a shared queue, into length-prefixed UTF-16 records
 * appended to EventInfo.ini under DllCurrentPath, and every 15 seconds or more moves that file
 * into the Logs folder. Each record passes through this pipeline in order: map the syscall name to
 * a short code, drop duplicate follow-ups after a create, pair renames, mark failures with "!",
 * tell renames from moves, apply the Sett.ndr rules filter, then format and write it. The file
 * also holds helpers for reading the last audit time, opening the SQL connection, reading a
 * registry value, status logging and file size checks. A second worker handler loops on
 * ObjLogReader.WriteNetAppData and updates the shared thread-running flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using ManageOntap;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using LogReader;

namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {
        #region Public Variable Define
        /// <summary>
        /// Static fields, so one value is shared by every LinuxParser instance and by any other
        /// code that sets them.
        /// </summary>
        public static bool bContentView = true;
        public static bool bExUser = false;
        public static List<string> IExUser = new List<string>();
        #endregion

        #region Get Details Region

        /// <summary>
        /// Returns the text between "msg=audit(" and the last ':' of the newest SYSCALL line, with
        /// its final '.' part removed. It returns "" when no line matches or parsing throws.
        /// </summary>
        private string GetLastEventDate(string strLastEventData)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enter GetLastEventDate ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");

            string strDateToWrite = "";
            try
            {
                // The input is split on "\n" only, so a "\r" left from CRLF text stays at the end
                // of each line.
                string[] arrLogsLines = System.Text.RegularExpressions.Regex.Split(strLastEventData, @"\n");
                int iIndexIs = arrLogsLines.Count() - 2;
                string strLine = arrLogsLines[Math.Max(iIndexIs, 0)];

                // Scans from the last line backwards, so the newest SYSCALL line wins and the loop
                // stops at the first match.
                for (int iLoopCount = arrLogsLines.Count() - 1; iLoopCount >= 0; iLoopCount--)
                {
                    string[] arrDataField = System.Text.RegularExpressions.Regex.Split(arrLogsLines[iLoopCount], " : ");
                    if (arrDataField[0].StartsWith(@"type=SYSCALL"))
                    {
                        // Only the part after the last "msg=audit" is kept. Parentheses are
                        // stripped so the time stamp and the serial after it can be split on ':'.
                        string[] arrDateField1 = System.Text.RegularExpressions.Regex.Split(arrDataField[0], "msg=audit");
                        string strTemp = arrDateField1.Last().Replace("(", "").Replace(")", "");
                        string[] arrDateTime = System.Text.RegularExpressions.Regex.Split(strTemp, ":");
                        // Rejoins every ':' piece except the last. For "(10:20:30.123:77)" the
                        // pieces are 10, 20, 30.123 and 77, which rejoin to "10:20:30.123".
                        for (int iLoopIndex = 0; iLoopIndex < arrDateTime.Count() - 1; iLoopIndex++)
                        {
                            strDateToWrite = strDateToWrite + ":" + arrDateTime[iLoopIndex];
                        }
                        strDateToWrite = strDateToWrite.TrimStart(':');
                        // Removes '.' followed by the text after the last dot, so "10:20:30.123"
                        // becomes "10:20:30".
                        string[] strDate = strDateToWrite.Split('.');
                        strDateToWrite = strDateToWrite.Replace('.' + strDate.Last(), "");
                        break;
                    }
                }
            } catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("GetLastEventDate Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
            }
          
            m_ObjCommonTasks.WriteNetAppLog("Exit GetLastEventDate ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
            return strDateToWrite;
        }

        /// <summary>
        /// Builds a connection string from ObjSQLCredentialDetail and opens it into
        /// m_SecuritySqlConnection. As a side effect it sets SecurityTableName. Any failure is
        /// swallowed, which can leave the field unset or holding an unopened connection.
        /// </summary>
        private void MakeSQLConnection()
        {
            try
            {
                SqlConnectionStringBuilder ConnectionString = new SqlConnectionStringBuilder();
                ConnectionString.InitialCatalog = m_FileServerInfo.ObjSQLCredentialDetail.SQLDataBaseName;
                ConnectionString.DataSource = m_FileServerInfo.ObjSQLCredentialDetail.SQLServerIP;
                // Assigned on every call, before the connection is attempted, so the table name is
                // set even when opening fails.
                m_FileServerInfo.ObjSQLCredentialDetail.SecurityTableName = "netapp_old_security_detail";
                if (m_FileServerInfo.ObjSQLCredentialDetail.bWindowsSecurity)
                {
                    ConnectionString.IntegratedSecurity = true;
                }
                else
                {
                    ConnectionString.UserID = m_FileServerInfo.ObjSQLCredentialDetail.SQLUserName;
                    ConnectionString.Password = m_FileServerInfo.ObjSQLCredentialDetail.SQLPassword;
                }

                // The builder writes integrated security as "Integrated Security=True". For
                // Windows security that text is rewritten to the SSPI form before the connection
                // is created.
                string strConnectionString = ConnectionString.ConnectionString;
                if (m_FileServerInfo.ObjSQLCredentialDetail.bWindowsSecurity)
                {
                    strConnectionString = strConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI");
                }
                m_SecuritySqlConnection = new SqlConnection(strConnectionString);
                m_SecuritySqlConnection.Open();
               
            }
            catch (Exception ex)
            { }
        }


     
        /// <summary>
        /// Reads a value under the FileSystemAuditor key. It returns "" when the OS is 64-bit but a
        /// key or value is missing, or when any other error occurs, because the null result throws
        /// inside the try.
        /// </summary>
        public string ReadStatusFromRegistry(string strKeyName)
        {
            string result = "";
            try
            {
                // On a 64-bit OS the value is read under Wow6432Node, which is where the 32-bit
                // registry view stores its keys.
                if (Environment.Is64BitOperatingSystem)
                {
                    // The first key is opened writable, but the subkeys below it are opened
                    // read-only, and only a read follows.
                    var registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                    registry = registry.OpenSubKey("Sysazo");
                    registry = registry.OpenSubKey("FileSystemAuditor");
                    result = registry.GetValue(strKeyName).ToString();

                }
                else
                {
                    var registry = Registry.LocalMachine.OpenSubKey("Software", true);
                    registry = registry.OpenSubKey("Sysazo");
                    registry = registry.OpenSubKey("FileSystemAuditor");
                    result = registry.GetValue(strKeyName).ToString();
                }
            }
            catch (Exception ex)
            { }

            return result;
        }

      
        /// <summary>
        /// Maps a syscall or event name to a two-letter code. Directories and files use separate
        /// tables, and any name not listed returns "". For example, "unlinkat" gives "DE" in both
        /// tables, while "open" gives "OP" only for a directory.
        /// </summary>
        private string GetEventType(string strEventName, bool bIsDir)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enetr GetEventType ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");

            string sReturn = "";
            try
            {
                // The directory table covers mkdir, rmdir, rename, attribute and mode changes,
                // owner changes and open.
                if (bIsDir)
                {
                    if (strEventName == "mkdir" || strEventName == "mkdirat")
                    {
                        sReturn = "CR";
                    }
                    else if (strEventName == "rmdir" || strEventName == "unlinkat")
                    {
                        sReturn = "DE";
                    }
                    else if (strEventName == "rename")
                    {
                        sReturn = "RE";
                    }
                    else if (strEventName == "setxattr" || strEventName == "lsetxattr" || strEventName == "fsetxattr" || strEventName == "chmod" || strEventName == "fchmod" || strEventName == "fchmodat")
                    {
                        sReturn = "MS";
                    }
                    else if (strEventName == "chown" || strEventName == "lchown" || strEventName == "fchown" || strEventName == "fchownat")
                    {
                        sReturn = "OS";
                    }
                    else if (strEventName == "open" || strEventName == "openat")
                    {
                        sReturn = "OP";
                    }
                }
                else
                {
                    // The file table has no open entry but adds create, read, pwrite and the
                    // time-stamp calls. Both pwrite and the time-stamp calls map to "MD" (modify).
                    if (strEventName == "create")
                    {
                        sReturn = "CR";
                    }
                    else if (strEventName == "read")
                    {
                        sReturn = "RD";
                    }
                    else if (strEventName == "rename")
                    {
                        sReturn = "RE";
                    }
                    else if (strEventName == "pwrite")
                    {
                        sReturn = "MD";
                    }
                    else if (strEventName == "utimensat" || strEventName == "futimesat")
                    {
                        sReturn = "MD";
                    }
                    else if (strEventName == "unlink" || strEventName == "unlinkat")
                    {
                        sReturn = "DE";
                    }
                    else if (strEventName == "setxattr" || strEventName == "lsetxattr" || strEventName == "fsetxattr" || strEventName == "chmod" || strEventName == "fchmod" || strEventName == "fchmodat")
                    {
                        sReturn = "MS";
                    }
                    else if (strEventName == "chown" || strEventName == "lchown" || strEventName == "fchown" || strEventName == "fchownat")
                    {
                        sReturn = "OS";
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("GetEventType Error : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
            }
            return sReturn;
        }

        /// <summary>
        /// Turns a code built by the writer worker into the display name that the rules filter
        /// matches. A leading "!" marks failure and must come before the "F" that marks a folder,
        /// so "!FOP" gives "Open (Fail)". A failed event gives a name only for CR and OP, and any
        /// other code gives "".
        /// </summary>
        private string GetEventTypeforRuleFile(string strEventName)
        {
            string strEvent = "";
            bool bIsFailed = false;
            if (strEventName == "")
            {
                return "";
            }

            if (strEventName.StartsWith("!"))
            {
                bIsFailed = true;
                strEventName = strEventName.Substring(1);
            }

            bool bIsFolder = false;
            if (strEventName.StartsWith("F"))
            {
                bIsFolder = true;
                strEventName = strEventName.Substring(1);
            }

            try
            {
                if (bIsFolder)
                {
                    if (bIsFailed)
                    {
                        if (strEventName == "CR")
                        {
                            strEvent = "Create";
                        }
                        else if (strEventName == "OP")
                        {
                            strEvent = "Open (Fail)";
                        }
                    }
                    else
                    {
                        if (strEventName == "CR")
                        {
                            strEvent = "Create";
                        }
                        else if (strEventName == "DE")
                        {
                            strEvent = "Delete";
                        }
                        else if (strEventName == "RE")
                        {
                            strEvent = "Rename";
                        }
                        else if (strEventName == "MS")
                        {
                            strEvent = "Security Change (Permissions)";
                        }
                        else if (strEventName == "MV")
                        {
                            strEvent = "Move";
                        }
                        else if (strEventName == "OS")
                        {
                            strEvent = "Security Change (Owner)";
                        }
                    }
                }
                else
                {
                    if (bIsFailed)
                    {
                        if (strEventName == "CR")
                        {
                            strEvent = "Create";
                        }
                        else if (strEventName == "OP")
                        {
                            strEvent = "Open/Modify (Fail)";
                        }
                    }
                    else
                    {
                        if (strEventName == "CR")
                        {
                            strEvent = "Create";
                        }
                        else if (strEventName == "RD")
                        {
                            strEvent = "Read";
                        }
                        else if (strEventName == "RE")
                        {
                            strEvent = "Rename";
                        }
                        else if (strEventName == "MD")
                        {
                            strEvent = "Modify";
                        }
                        else if (strEventName == "DE")
                        {
                            strEvent = "Delete";
                        }
                        else if (strEventName == "MS")
                        {
                            strEvent = "Security Change (Permissions)";
                        }
                        else if (strEventName == "MV")
                        {
                            strEvent = "Move";
                        }
                        else if (strEventName == "OS")
                        {
                            strEvent = "Security Change (Owner)";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("GetEventTypeforRuleFile Error :" + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
            }
            // Forces a garbage collection on every call. This runs once for each event that
            // reaches the rules check.
            GC.Collect();
            return strEvent;
        }
        #endregion

        #region M_WriterWorkerProcessForLinux_DoWork

        /// <summary>
        /// Background worker body for Linux events. The outer loop rebuilds per-pass state and
        /// repeats while ThreadRunning is true. The inner loop processes one queued event per turn,
        /// or sleeps for 7 seconds when the queue is empty.
        /// </summary>
        private void M_WriterWorkerProcessForLinux_DoWork(object sender, DoWorkEventArgs e)
        {
            try{
            do
            {
                // Cancellation is checked only at the start of an outer pass. Inside the inner
                // loop, only ThreadRunning and the folder check end processing.
                if (m_WriterWorkerProcess.CancellationPending)
                {
                    break;
                }
                string strDllCurrentPath = m_FileServerInfo.DllCurrentPath;
                // EventInfo.ini under DllCurrentPath is the live output file that each record is
                // appended to.
                string EventFileLocation = m_FileServerInfo.DllCurrentPath + @"\" + "EventInfo.ini".TrimStart('\\');
                string LogFolderPath = m_FileServerInfo.DllCurrentPath + @"\Logs";
                if (!Directory.Exists(LogFolderPath))
                {
                    Directory.CreateDirectory(LogFolderPath);
                }


                // If the working folder has disappeared, the worker stops the server's thread flag
                // and cancels the reader worker before leaving the loop.
                if (!Directory.Exists(strDllCurrentPath))
                {
                    m_FileServerInfo.StopThread(false);
                    try
                    {
                        m_ReaderWorkerProcess.CancelAsync();
                        break;
                    }
                    catch (Exception ex)
                    {
                        break;
                    }
                }
                CommonTasks objCommonTasks;
                objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);
                // This path inside Logs is handed to GetNewFileLocation, which supplies the target
                // name used when the live file is moved.
                string LogFileLocation = LogFolderPath.TrimEnd('\\') + @"\" + "EventInfo.ini".TrimStart('\\');

                string strRuleFilePath = m_FileServerInfo.DllCurrentPath + @"\Sett.ndr";

                // Starts the move timer at the beginning of the pass, so the first move happens at
                // least 15 seconds later.
                DateTime m_dLastTimeMovedFile = DateTime.Now;
                // bIsCreated with objEvent remembers the last file create, and bIsRename with
                // objSecondEvent remembers the first rename of a pair. Both are reset whenever the
                // outer loop starts a new pass.
                bool bIsCreated = false, bIsRename = false;
                CEventDetail objEvent = new CEventDetail();
                CEventDetail objSecondEvent = new CEventDetail();
                CFilterEvents objFilterEvent = new CFilterEvents();

                while (true)
                {
                    if (!m_FileServerInfo.ThreadRunning)
                    {
                        break;
                    }
                    if (!Directory.Exists(strDllCurrentPath))
                    {
                        m_FileServerInfo.StopThread(false);
                        try
                        {
                            m_ReaderWorkerProcess.CancelAsync();
                            break;
                        }
                        catch (Exception ex)
                        {
                            break;
                        }
                    }
                    DateTime dNow = DateTime.Now;
                    // At most once every 15 seconds, the live file is moved into the Logs folder
                    // so it can be handed on while new records start a fresh file.
                    if ((dNow.Subtract(m_dLastTimeMovedFile)) >= TimeSpan.FromSeconds(15))
                    {
                        m_dLastTimeMovedFile = dNow;
                        if (File.Exists(EventFileLocation))
                        {
                            try
                            {
                                string strNewPath = objCommonTasks.GetNewFileLocation(LogFileLocation);
                                // m_strCurrentlyMovingFilePath holds the target path only while
                                // File.Move runs and is cleared afterwards, even when the move
                                // fails.
                                m_strCurrentlyMovingFilePath = strNewPath;
                                File.Move(EventFileLocation, strNewPath);
                            }
                            catch (Exception ex)
                            {
                                m_ObjCommonTasks.WriteNetAppLog("Error in EventFile to LOG FOLDER : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
                            }
                            m_strCurrentlyMovingFilePath = "";
                        }
                    }
                    // Count is read without the lock. Only the Dequeue itself is done under the
                    // lock on the queue object.
                    if (m_pEventDetail.Count > 0)
                    {
                        CEventDetail objEventDetail = null;
                        lock (m_pEventDetail)
                        {
                            objEventDetail = (CEventDetail)m_pEventDetail.Dequeue();
                        }

                        try
                        {
                        if (objEventDetail != null)
                        {
                            // Events with no time or no event name are dropped before any mapping.
                            if (string.IsNullOrEmpty(objEventDetail.dateTime) || string.IsNullOrEmpty(objEventDetail.What))
                            {
                                objEventDetail = null;
                                continue;
                            }

                            // A bIsDir value of "z" (case-insensitive) marks a directory. Later
                            // checks treat "" as a file.
                            bool bIsFolder = objEventDetail.bIsDir.Equals("z", StringComparison.OrdinalIgnoreCase) ? true : false;
                            string strWhat = GetEventType(objEventDetail.What, bIsFolder);

                            // Names that GetEventType does not know map to "" and are discarded
                            // here.
                            if (string.IsNullOrEmpty(strWhat.Trim()))
                            {
                                objEventDetail = null;
                                continue;
                            }

                            // For files only: a create is copied field by field into objEvent, so
                            // the next events can be compared against it.
                            if (!bIsCreated && !bIsFolder)
                            {
                                if (strWhat == "CR")
                                {
                                    bIsCreated = true;
                                    objEvent.bIsDir = objEventDetail.bIsDir;
                                    objEvent.dateTime = objEventDetail.dateTime;
                                    objEvent.NewPath = objEventDetail.NewPath;
                                    objEvent.OldPath = objEventDetail.OldPath;
                                    objEvent.ProcessName = objEventDetail.ProcessName;
                                    objEvent.Status = objEventDetail.Status;
                                    objEvent.UserName = objEventDetail.UserName;
                                    objEvent.What = objEventDetail.What;
                                    objEvent.Where = objEventDetail.Where;
                                    objEvent.OldSecurity = objEventDetail.OldSecurity;
                                    objEvent.NewSecurity = objEventDetail.NewSecurity;
                                    objEvent.bIsShareEvent = objEventDetail.bIsShareEvent;
                                }
                            }
                            else if (bIsCreated && !bIsFolder)
                            {
                                // A newer create replaces the remembered one and restarts the
                                // 2-second window.
                                if (strWhat == "CR")
                                {
                                    bIsCreated = true;
                                    objEvent.bIsDir = objEventDetail.bIsDir;
                                    objEvent.dateTime = objEventDetail.dateTime;
                                    objEvent.NewPath = objEventDetail.NewPath;
                                    objEvent.OldPath = objEventDetail.OldPath;
                                    objEvent.ProcessName = objEventDetail.ProcessName;
                                    objEvent.Status = objEventDetail.Status;
                                    objEvent.UserName = objEventDetail.UserName;
                                    objEvent.What = objEventDetail.What;
                                    objEvent.Where = objEventDetail.Where;
                                    objEvent.OldSecurity = objEventDetail.OldSecurity;
                                    objEvent.NewSecurity = objEventDetail.NewSecurity;
                                    objEvent.bIsShareEvent = objEventDetail.bIsShareEvent;

                                }
                                else if (bIsCreated)
                                {
                                    // A failed parse leaves DateTime.MinValue. If both parses
                                    // fail, the difference is zero, which counts as inside the
                                    // window.
                                    DateTime.TryParse(objEvent.dateTime, out DateTime dEvent);
                                    DateTime.TryParse(objEventDetail.dateTime, out DateTime dEventDetail);
                                    TimeSpan tsDiff = dEventDetail.Subtract(dEvent);
                                    // A read, modify or permission change on the same path,
                                    // process, status, user and type within 2 seconds of the
                                    // create is treated as part of the create and dropped. For
                                    // example, a create at 10:00:00 followed by a write at
                                    // 10:00:01 keeps only the create. Once a later event is 2
                                    // seconds or more away, the window closes.
                                    if (tsDiff < TimeSpan.FromSeconds(2))
                                    {
                                        if ((strWhat.Equals("MD") || strWhat.Equals("RD") || strWhat.Equals("MS")) && CompareEventValues(objEvent, objEventDetail))
                                        {
                                            objEventDetail = null;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        bIsCreated = false;
                                    }
                                }
                            }


                            // The folder "F" prefix is added here, so the rename pairing below
                            // only sees file renames ("RE"), never folder renames ("FRE").
                            if (bIsFolder)
                            {
                                strWhat = "F" + strWhat;
                            }

                            if (strWhat.Equals("RE", StringComparison.OrdinalIgnoreCase))
                            {
                                // The first rename is stored and still written as a normal rename.
                                if (!bIsRename)
                                {
                                    bIsRename = true;
                                    objSecondEvent.bIsDir = objEventDetail.bIsDir;
                                    objSecondEvent.dateTime = objEventDetail.dateTime;
                                    objSecondEvent.NewPath = objEventDetail.NewPath;
                                    objSecondEvent.OldPath = objEventDetail.OldPath;
                                    objSecondEvent.ProcessName = objEventDetail.ProcessName;
                                    objSecondEvent.Status = objEventDetail.Status;
                                    objSecondEvent.UserName = objEventDetail.UserName;
                                    objSecondEvent.What = objEventDetail.What;
                                    objSecondEvent.Where = objEventDetail.Where;
                                    objSecondEvent.OldSecurity = objEventDetail.OldSecurity;
                                    objSecondEvent.NewSecurity = objEventDetail.NewSecurity;
                                    objSecondEvent.bIsShareEvent = objEventDetail.bIsShareEvent;
                                }
                                else if (bIsRename && strWhat.Equals("RE", StringComparison.OrdinalIgnoreCase))
                                {
                                    // If a second rename moves the path back to the first rename's
                                    // old path, with the same status, process, type and user, it
                                    // is rewritten as a modify of that path with no new path. For
                                    // example, a→b then b→a records the second event as MD on a.
                                    // The pair state is cleared whether or not the second rename
                                    // matches.
                                    if (objSecondEvent.OldPath == objEventDetail.NewPath && objSecondEvent.Status == objEventDetail.Status && objSecondEvent.ProcessName == objEventDetail.ProcessName && objSecondEvent.bIsDir == objEventDetail.bIsDir && objSecondEvent.UserName == objEventDetail.UserName)
                                    {
                                        objEventDetail.OldPath = objEventDetail.NewPath;
                                        objEventDetail.NewPath = "";
                                        objEventDetail.What = "utimensat";
                                        strWhat = "MD";
                                    }
                                    bIsRename = false;
                                }
                            }

                            // Any status other than "yes" marks the event as failed with a leading
                            // "!". This gives codes such as "!RE" and "!FMS".
                            if (objEventDetail.Status.Equals("yes", StringComparison.OrdinalIgnoreCase) == false)
                            {
                                strWhat = "!" + strWhat;
                            }


                            // A rename becomes a move when the parent folders differ. The last '/'
                            // part is removed from each path and the remainders are compared. For
                            // example, "/a/x.txt" to "/b/x.txt" leaves "/a/" and "/b/", so "RE"
                            // becomes "MV" and "!FRE" becomes "!FMV". "/a/x" to "/a/y" stays "RE".
                            if (strWhat == "RE" || strWhat == "FRE" || strWhat == "!RE" || strWhat == "!FRE")
                            {
                                string strOldPath = objEventDetail.OldPath;
                                string strNewPath = objEventDetail.NewPath;
                                string strFileName1 = strOldPath.Split('/').Last();
                                string strFileName2 = strNewPath.Split('/').Last();
                                int index = strOldPath.LastIndexOf(strFileName1);
                                // When the name is at index 0, meaning there is no folder part,
                                // the path is left whole.
                                if (index > 0)
                                {
                                    int count = strFileName1.Length;
                                    strOldPath = strOldPath.Remove(index, count);
                                }

                                index = strNewPath.LastIndexOf(strFileName2);
                                if (index > 0)
                                {
                                    int count = strFileName2.Length;
                                   strNewPath = strNewPath.Remove(index, count);
                                }

                                if (strOldPath != strNewPath)
                                {
                                    strWhat = strWhat.Replace("RE", "MV");
                                }
                            }

                            // Permission and owner events whose old and new security strings are
                            // equal describe no change and are dropped.
                            if (strWhat == "MS" || strWhat == "!MS" || strWhat == "OS" || strWhat == "!OS" || strWhat == "FMS" || strWhat == "!FMS" || strWhat == "FOS" || strWhat == "!FOS")
                            {
                                if (objEventDetail.OldSecurity == objEventDetail.NewSecurity)
                                {
                                    objEventDetail = null;
                                    continue;
                                }
                            }

                            // For a failed directory event with status exactly "no", delete,
                            // rename, move, open and security failures are all recorded as a
                            // failed open ("!FOP"). Renames and moves lose their new path. Other
                            // non-"yes" statuses keep their own codes.
                            if (objEventDetail.bIsDir.Equals("z", StringComparison.OrdinalIgnoreCase) && objEventDetail.Status.Equals("no", StringComparison.OrdinalIgnoreCase))
                            {
                                if (strWhat == "!FDE" || strWhat == "!FRE" || strWhat == "!FMV" || strWhat == "!FOP" || strWhat == "!FMS" || strWhat == "!FOS")
                                {
                                    if (strWhat == "!FRE" || strWhat == "!FMV")
                                    {
                                        objEventDetail.NewPath = "";
                                    }
                                    strWhat = "!FOP";
                                }
                            }

                            // Same rule for files: with status "no", these failures become "!OP",
                            // and renames and moves lose their new path.
                            if (objEventDetail.bIsDir.Equals("", StringComparison.OrdinalIgnoreCase) && objEventDetail.Status.Equals("no", StringComparison.OrdinalIgnoreCase))
                            {
                                if (strWhat == "!RD" || strWhat == "!RE" || strWhat == "!MD" || strWhat == "!DE" || strWhat == "!MS" || strWhat == "!MV" || strWhat == "!OS")
                                {
                                    if (strWhat == "!RE" || strWhat == "!MV")
                                    {
                                        objEventDetail.NewPath = "";
                                    }
                                    strWhat = "!OP";
                                }
                            }


                            // The rules filter matches display names, so What holds the display
                            // name (for example "Modify") during filtering. The short code is put
                            // back after the filter passes.
                            string strWhat1 = GetEventTypeforRuleFile(strWhat);
                            objEventDetail.What = strWhat1;



                            string sSrvAuditType = "0";
                            try
                            {
                                // Rules are reloaded from Sett.ndr only when the file is not in
                                // use and has changed. Otherwise the rules already held in
                                // m_ObjCRulesData are used.
                                if (System.IO.File.Exists(strRuleFilePath))
                                {
                                    bool bCheckFlag = m_ObjCCReadRules.bIsNotFileUsing(strRuleFilePath);
                                    if (bCheckFlag)
                                    {
                                        if (m_ObjCCReadRules.CheckRuleFileUpdate(strRuleFilePath))
                                        {
                                            m_ObjCRulesData = m_ObjCCReadRules.ReadRules(strRuleFilePath);
                                        }
                                    }
                                }
                                else
                                {
                                    objCommonTasks.WriteNetAppLog("Rule File sett.ndr file path not found from Write thread", m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.ServerOperatingSystem, "");
                                }
                            }
                            catch (Exception)
                            { }

                            // IsFilterPass decides whether the event is kept and can set
                            // sSrvAuditType by reference. That value starts as "0" and goes into
                            // the record.
                            bool bFilterPass = objFilterEvent.IsFilterPass(m_ObjCRulesData, objEventDetail, ref sSrvAuditType, m_FileServerInfo);

                            if (!bFilterPass)
                            {
                                objEventDetail = null;
                                continue;
                            }

                            objEventDetail.What = strWhat;

                            // The raw old and new security strings are kept before NewSecurity is
                            // rewritten, because the Where text below is built from the originals.
                            string strOldSecurity = objEventDetail.OldSecurity;
                            string strNewSecurity = objEventDetail.NewSecurity;
                            objEventDetail.Where = "NA";

                            #region to manage the Where column
                            // Literal backslash-n sequences become spaces. The combined field is
                            // then old + "%LNX%" + new, so both states travel in a single column.
                            objEventDetail.NewSecurity = objEventDetail.NewSecurity.Replace("\\n", " ");
                            objEventDetail.NewSecurity = objEventDetail.OldSecurity + "%LNX%" + objEventDetail.NewSecurity;

                            if (strWhat == "MS" || strWhat == "!MS" || strWhat == "OS" || strWhat == "!OS" || strWhat == "FMS" || strWhat == "!FMS" || strWhat == "FOS" || strWhat == "!FOS")
                            {
                                // Security strings are split on "-X-". Element 1 is used as the
                                // owner and the last element as the group. A string with fewer
                                // than two parts throws, and the outer catch then logs the error
                                // and skips the event.
                                string[] strTemp1 = System.Text.RegularExpressions.Regex.Split(strOldSecurity, "-X-");
                                string[] strTemp2 = System.Text.RegularExpressions.Regex.Split(strNewSecurity, "-X-");
                                string strOwner1 = strTemp1[1];
                                string strOwner2 = strTemp2[1];
                                string strGroup1 = strTemp1.Last();
                                string strGroup2 = strTemp2.Last();

                                string strWherePath = "";

                                if (strWhat == "MS" || strWhat == "!MS" || strWhat == "FMS" || strWhat == "!FMS")
                                {
                                    // For permission changes, Where gives the owner and group and
                                    // the first three characters of the old and new strings. Both
                                    // strings need at least three characters.
                                    strWherePath = "Owner : " + strOwner1 + " ; Group : " + strGroup1 + " ; Security changed from " + strOldSecurity.Substring(0, 3);
                                    strWherePath = strWherePath + " to " + strNewSecurity.Substring(0, 3);
                                }
                                else
                                {
                                    // For owner changes, only the owner and group parts that
                                    // actually differ are listed. If neither differs, Where is "".
                                    if (strOwner1 != strOwner2)
                                    {
                                        strWherePath = strWherePath + "Owner changed from " + strOwner1 + " to " + strOwner2 + "; ";
                                    }

                                    if (strGroup1 != strGroup2)
                                    {
                                        strWherePath = strWherePath + "Group changed from " + strGroup1 + " to " + strGroup2;
                                    }
                                }
                                objEventDetail.Where = strWherePath;
                            }
                            #endregion
                            #region to update date in the file start with Quote
                            // Time text such as "YYYY/MM/DD hh:mm:ss" becomes
                            // "'YYYY-MM-DDThh:mm:ss'": the space becomes T, slashes become dashes,
                            // and the whole value is wrapped in single quotes.
                            objEventDetail.dateTime = objEventDetail.dateTime.Replace(" ", "T") ;
                            objEventDetail.dateTime = objEventDetail.dateTime.Replace("/", "-") ;
                            objEventDetail.dateTime = "'" + objEventDetail.dateTime + "'";
                            #endregion
                            #region Convert Path 

                            string sNewOldPath = objEventDetail.OldPath;
                            // Forward slashes become backslashes, so "/a/b" is written as "\a\b".
                            sNewOldPath = sNewOldPath.Replace("/", "\\").TrimStart('/');

                            string sNewNewPath = objEventDetail.NewPath;
                            sNewNewPath = sNewNewPath.Replace("/", "\\").TrimStart('/');
                            #endregion

                            // Share events get a trailing "Z" on their code, for example "MD"
                            // becomes "MDZ".
                            if (objEventDetail.bIsShareEvent == "TRUE")
                            {
                                strWhat = strWhat + "Z";
                            }
                            // A record is nine '|'-separated fields ending in '#': time, user,
                            // code, old path, new path, process, audit type, Where, and the
                            // combined security field.
                            string strRecord = objEventDetail.dateTime + "|" +
                                                                objEventDetail.UserName + "|" +
                                                                 strWhat + "|" +
                                                                 sNewOldPath + "|" +
                                                                 sNewNewPath + "|" +
                                                                 objEventDetail.ProcessName + "|" +
                                                                 sSrvAuditType + "|" +
                                                                 objEventDetail.Where + "|" +
                                                                 objEventDetail.NewSecurity + "#";
                            // The folder is checked again before writing, so a record is never
                            // appended after the working folder has been removed.
                            if (!Directory.Exists(strDllCurrentPath))
                            {
                                m_FileServerInfo.StopThread(false);
                                try
                                {
                                    m_ReaderWorkerProcess.CancelAsync();
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }

                            try
                            {
                                string strFileNameToWrite = "";
                                strFileNameToWrite = m_FileServerInfo.DllCurrentPath + "\\DebugLogs\\WriteOutput.txt";
                                // A plain-text copy of each record goes to
                                // DebugLogs\WriteOutput.txt, but only when that folder already
                                // exists.
                                if (Directory.Exists(m_FileServerInfo.DllCurrentPath + "\\DebugLogs"))
                                {
                                    System.IO.File.AppendAllText(strFileNameToWrite, strRecord + Environment.NewLine);
                                }
                            }
                            catch (Exception ex)
                            { }

                            try
                            {
                                // The prefix is the record's character count, not its byte count.
                                // A reader must take the 4-byte little-endian int N written by
                                // BinaryWriter and then read 2*N bytes of UTF-16LE
                                // (Encoding.Unicode, no byte-order mark).
                                int iCount = strRecord.Length;
                                using (BinaryWriter binWtr = new BinaryWriter(File.Open(EventFileLocation, System.IO.FileMode.Append)))
                                {
                                    binWtr.Write(iCount);

                                    byte[] barrWritable = Encoding.Unicode.GetBytes(strRecord);
                                    binWtr.Write(barrWritable);
                                }
                                objEventDetail = null;
                            }
                            catch (Exception appendEx)
                            {
                                // If the append fails, the error is logged together with the
                                // record text, and that event is not written again.
                                objCommonTasks.WriteNetAppLog(strRecord + " File not Write for send ERROR: " + appendEx.Message, m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.ServerOperatingSystem, "");
                            }

                            if (!m_FileServerInfo.ThreadRunning)
                            {
                                break;
                            }

                            GC.Collect();
                        }
                        }
                        catch (Exception ex)
                        {
                            m_ObjCommonTasks.WriteNetAppLog("M_WriterWorkerProcessForLinux_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
                        }
                    }
                    else
                    {
                        // An empty queue is polled every 7 seconds. The 15-second file move check
                        // only runs between these sleeps or between events.
                        Thread.Sleep(7000);
                    }
                }
                // Per-pass state is released here. The next outer pass starts with no remembered
                // create or rename.
                objEvent = null;
                objSecondEvent = null;
                objCommonTasks = null;
                objFilterEvent = null;
                GC.Collect();

                } while (m_FileServerInfo.ThreadRunning == true);

                // Once ThreadRunning is false, the worker asks its own BackgroundWorker to cancel.
                // Errors from that call are ignored.
                if (!m_FileServerInfo.ThreadRunning)
                {
                    try
                    {
                        m_WriterWorkerProcess.CancelAsync();      
                    }
                    catch (Exception ex)
                    { }
                }
            }
            catch (System.Exception)
            {

            }
        }
        #endregion

        #region CompareEventValues

        /// <summary>
        /// Returns true when both events have the same type flag, old path, process, status and
        /// user. The new path and time are not compared. It logs an exit line on every call.
        /// </summary>
        private bool CompareEventValues(CEventDetail objLastEventDetail, CEventDetail objEventDetail)
        {
            bool bCheckFlag = false;

            try
            {
                if (objLastEventDetail.bIsDir == objEventDetail.bIsDir && objLastEventDetail.OldPath == objEventDetail.OldPath && objLastEventDetail.ProcessName == objEventDetail.ProcessName && objLastEventDetail.Status == objEventDetail.Status && objLastEventDetail.UserName == objEventDetail.UserName)
                    bCheckFlag = true;
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("CompareEventValues Error : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");

            }
            m_ObjCommonTasks.WriteNetAppLog("Exit CompareEventValues ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, "");
            return bCheckFlag;
        }
        #endregion

        #region M_WriterWorkerProcessForNetApp_DoWork

        /// <summary>
        /// Second writer body: it marks the writer as running and repeats
        /// ObjLogReader.WriteNetAppData while ThreadRunning is true, passing this worker and the
        /// shared server and error objects.
        /// </summary>
        private void M_WriterWorkerProcessForNetApp_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                m_bWriterThreadRunning = true;
                do
                {

                    ObjLogReader.WriteNetAppData(m_WriterWorkerProcess, m_FileServerInfo, ObjLogReader, m_ObjErrorDetail);
                } while (m_FileServerInfo.ThreadRunning == true);

                if (!m_FileServerInfo.ThreadRunning)
                {
                    try
                    {
                        // When the writer stops, it clears its own flag. If the reader, writer and
                        // sender flags are all false, it also clears bAllThreadRunning on the
                        // shared server info.
                        m_WriterWorkerProcess.CancelAsync();
                        m_bWriterThreadRunning = false;
                        if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                    catch (Exception ex)
                    { }
                }
            }
            catch (Exception ex)
            { }
        }
        #endregion

        #region Check Common Sett file section

        /// <summary>
        /// Returns true when the file's last-write time differs from m_dLastWriteTime, and stores
        /// the new time. A later call with the file unchanged returns false. A missing file, or any
        /// error, returns false and leaves the stored time unchanged.
        /// </summary>
        private bool CheckCommSettFileUpdate(string str_FilePath)
        {
            bool IsUpdate = false;
            try
            {
                if (File.Exists(str_FilePath))
                {
                    FileInfo fileInfo = new FileInfo(str_FilePath);
                    if (m_dLastWriteTime != fileInfo.LastWriteTime)
                    {
                        IsUpdate = true;
                        m_dLastWriteTime = fileInfo.LastWriteTime;
                    }
                }
            }
            catch (Exception ex)
            { }
            return IsUpdate;
        }

        #endregion

        /// <summary>
        /// Appends a time-stamped line to StatusLogs.txt, then deletes every .txt file in the same
        /// folder that is larger than 1 MB, including StatusLogs.txt itself. All errors are
        /// ignored.
        /// </summary>
        private void WriteStatus(string Data)
        {
            try
            {
                // The folder is worked out once and cached in m_NetAppFilerFolderPath. The server
                // name is added unless the path already ends with it. For example, "base\" and
                // "base" both become "base\srv1" for server "srv1", while "base\srv1" stays as it
                // is.
                if (string.IsNullOrEmpty(m_NetAppFilerFolderPath))
                {
                    if (m_FileServerInfo.DllCurrentPath.EndsWith(@"\"))
                    {
                        if (m_FileServerInfo.DllCurrentPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                        {
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath;
                        }
                        else
                        {
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath + m_FileServerInfo.FileServerIPOrName;
                        }
                    }
                    else
                    {
                        if (m_FileServerInfo.DllCurrentPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                        {
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath;
                        }
                        else
                        {
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath + @"\" + m_FileServerInfo.FileServerIPOrName;
                        } 
                    }
                }
                System.IO.File.AppendAllText(m_NetAppFilerFolderPath + @"\StatusLogs.txt", DateTime.Now.ToString() + "   " + Data + Environment.NewLine);
                IEnumerable<string> folders = System.IO.Directory.EnumerateFiles(m_NetAppFilerFolderPath, "*.txt");

                foreach (var fol in folders)
                {
                    if (File.Exists(fol))
                    {
                        // The size is compared in megabytes as a double, so a 1,100,000-byte file
                        // (about 1.05 MB) is deleted.
                        if (GetFileSizeInMB(fol) > 1)
                        {
                            File.Delete(fol);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Converts a file's length to megabytes by dividing by 1024 twice in floating point, so
        /// 1,572,864 bytes gives 1.5. A missing or unreadable file gives 0.
        /// </summary>
        private double GetFileSizeInMB(string str_FilePath)
        {
            double Result = 0;
            try
            {
                FileInfo fileInfo = new FileInfo(str_FilePath);
                long FileSize = fileInfo.Length;
                Result = FileSize / 1024f / 1024f;
            }
            catch (Exception Ex)
            {
            }
            return Result;
        }
    }
}
