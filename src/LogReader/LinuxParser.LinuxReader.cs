/*
 * Runs a background loop that reaches a share on a Linux file server, checks its folders and
 * settings, and turns the audit bundles found there into events on the shared queue
 * m_pEventDetail. M_ReaderWorkerProcessForLinux_DoWork connects or reconnects, checks
 * CommSett.txt, copies the rule file once, then moves each *LEP*.tgz bundle, oldest first, into a
 * local LFSAgent folder and unpacks it. ReadLinuxLogAndFillQueue pairs the raw and interpreted
 * logs of one bundle by audit serial number and enqueues each event that converts. Fatal setup
 * problems call StopThread(false) and cancel m_WriterWorkerProcess, so the reader and writer stop
 * together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {
        /// <summary>
        /// DoWork handler of the reader BackgroundWorker; it loops while
        /// m_FileServerInfo.ThreadRunning is true, and every failure inside is logged, not thrown,
        /// so the worker ends quietly.
        /// </summary>
        private void M_ReaderWorkerProcessForLinux_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Guards the Sett.ndr rule-file check so it runs on the first pass that gets that
                // far and never again.
                bool bOnlyFirstTimeRead = true;
                m_ObjCommonTasks.WriteNetAppLog("Enter M_ReaderWorkerProcessForLinux_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                // An empty strConnectedPath means not connected; the loop connects only then, and
                // later passes just check that the path still exists.
                string strConnectedPath = "";
                bool bConnectionCreated = false;
                // Replaced whenever CommSett.txt is read again, so it holds the last settings that
                // were read.
                CCommSett objCCommSett = new CCommSett();
                CommonTasks objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);
                do
                {
                    //if connection not established or removed then 
                    if (m_ReaderWorkerProcess.CancellationPending == true)
                    {
                        WriteStatus("m_ReaderWorkerProcess.CancellationPending -> True");
                        break;
                    }
                    // -1 stays if the server could not be reached; CheckOrCreateConnection sets it
                    // to 0 or an error code otherwise, which picks the log message below.
                    int iLogonStatus = -1;
                    if (strConnectedPath == "")
                    {
                        // Passed by ref so CheckOrCreateConnection can return the resolved address
                        // or host name that it used.
                        string strIPOrName = m_FileServerInfo.FileServerIPOrName;
                        //Check connection  here with true parameter
                        if (objCommonTasks.CheckOrCreateConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.LogVolumeName,
                            m_FileServerInfo.DomainName, ref strIPOrName, m_FileServerInfo.DomainUserName, m_FileServerInfo.DomainPassword,
                            ref iLogonStatus, ref strConnectedPath) == false)
                        {
                            string strErroMessage = "";
                            if (iLogonStatus == -1)
                            {
                                strErroMessage = "Ping failed : " + m_FileServerInfo.FileServerIPOrName + " or " + strIPOrName;
                            }
                            else if (iLogonStatus == 0)
                            {
                                strErroMessage = "Connectionm make but LFSAgent folder access failed with " + m_FileServerInfo.FileServerIPOrName + " or " + strIPOrName;
                            }
                            else
                            {
                                strErroMessage = "M_ReaderWorkerProcess_DoWork->CheckOrCreateConnection-> FirstAttempt->ErrorCode:" + iLogonStatus;
                            }
                            objCommonTasks.WriteNetAppLog(strErroMessage, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            // Only this fixed set of error codes raises m_bIsLogonConnectionFail;
                            // other failures leave the flag as it was, and a later successful
                            // connection clears it.
                            if (iLogonStatus == 1326 || iLogonStatus == 86 || iLogonStatus == 1330 || iLogonStatus == 1331 || iLogonStatus == 1327 || iLogonStatus == 1325 || iLogonStatus == 1324 || iLogonStatus == 1323)
                            {
                                m_bIsLogonConnectionFail = true;
                            }
                            bConnectionCreated = false;
                            strConnectedPath = "";
                            // Wait 30 seconds before trying again; continue in a do-while still
                            // tests ThreadRunning, so a stop request ends the loop here.
                            Thread.Sleep(30000);

                            continue;
                        }
                        else
                        {
                            objCommonTasks.WriteNetAppLog("GetIP or Host:  " + strIPOrName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            objCommonTasks.WriteNetAppLog("Connection make successfully with " + strConnectedPath, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            m_bIsLogonConnectionFail = false;
                            bConnectionCreated = true;
                            // Fills in the server name from the resolved value only when none was
                            // configured, so later log lines carry a name.
                            if (m_FileServerInfo.FileServerIPOrName == "")
                            {
                                m_FileServerInfo.FileServerIPOrName = strIPOrName;
                            }
                          
                        }
                    }
                    else
                    {
                        // The share can drop between passes; on loss the path is cleared so the
                        // next pass reconnects from scratch.
                        if (Directory.Exists(strConnectedPath) == false)
                        {
                            objCommonTasks.WriteNetAppLog("Connection not found with " + strConnectedPath, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            strConnectedPath = "";
                            bConnectionCreated = false;
                            Thread.Sleep(30000);
                            continue;
                        }
                    }
                    if (bConnectionCreated)
                    {
                        // Bundles are read from the AuditLogs subfolder of the share; the share
                        // path is trimmed of trailing backslashes so exactly one separator is
                        // added.
                        string strFullCopyPathAccumulatedLogs = strConnectedPath.TrimEnd(new char[] { '\\' }) + "\\AuditLogs";
                        // Local working root: rule file, LFSAgent folder and unpacked bundles all
                        // live under the current DLL folder.
                        string strFilePathOfAccumulatedLogs = m_FileServerInfo.DllCurrentPath;

                        if (Directory.Exists(strConnectedPath))
                        {
                            // The share is reachable but has no AuditLogs folder: the reader stops
                            // the thread state, cancels the writer worker and leaves the loop for
                            // good.
                            if (Directory.Exists(strFullCopyPathAccumulatedLogs) == false)
                            {
                                objCommonTasks.WriteNetAppLog("M_ReaderWorkerProcess_DoWork->LFSAgent folder access successfully but AuditLogs folder not found. It may have been uninstalled from Linux FileServer.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                m_FileServerInfo.StopThread(false);
                                try
                                {
                                    m_WriterWorkerProcess.CancelAsync();
                                    // Both the try and the catch break, so the loop is left
                                    // whether or not CancelAsync throws.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            objCommonTasks.WriteNetAppLog("M_ReaderWorkerProcess_DoWork->LFSAgent folder not Access so retry after 30 Second.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);

                            Thread.Sleep(30000);
                            continue;
                        }
                        // Without the local root there is nowhere to move or unpack bundles, so
                        // this is fatal just like the missing AuditLogs folder.
                        if (Directory.Exists(strFilePathOfAccumulatedLogs) == false)
                        {
                            objCommonTasks.WriteNetAppLog(strFilePathOfAccumulatedLogs + " Destination Folder not Exist. ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            m_FileServerInfo.StopThread(false);
                            try
                            {
                                m_WriterWorkerProcess.CancelAsync();
                                break;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }
                        }
                        string strCommSettFilePath = strConnectedPath.TrimEnd(new char[] { '\\' }) + "\\CommSett.txt";
                        // CommSett.txt is read only when CheckCommSettFileUpdate reports a change,
                        // not on every pass.
                        if (CheckCommSettFileUpdate(strCommSettFilePath))
                        {
                            objCommonTasks.WriteNetAppLog("Comm SettFile updated found ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            try
                            {
                                objCCommSett = objCommonTasks.ReadCommSettFile(strCommSettFilePath);
                                // An empty IP count is taken as a failed read; it is logged and
                                // the pass goes on with no IP check.
                                if (string.IsNullOrEmpty(objCCommSett.str_IPCOUNT) == false)
                                {
                                    objCommonTasks.WriteNetAppLog("IPCOUNT found in Commsett.txt  " + objCCommSett.str_IPCOUNT, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                    //Match All IP and get Index
                                    string strLocalENIP = objCommonTasks.GetEnableLocalIPAddress();
                                    objCommonTasks.WriteNetAppLog("LocalIP  " + strLocalENIP, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                    // The first enabled local address is tried first; if it is
                                    // absent the check widens to every local address before the
                                    // reader gives up.
                                    if (objCCommSett.List_IP.Contains(strLocalENIP) == false)
                                    {
                                        objCommonTasks.WriteNetAppLog("Local System IP not found in CommSett.txt in linux Machine Share going to compare all IP list " + strLocalENIP, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                        List<string> pLocalIPs = objCommonTasks.GetAllLocalIPAddress();
                                        // Only one shared address is needed: with List_IP {A, B}
                                        // and local addresses {C, B}, the count is 1 and reading
                                        // goes on.
                                        var pMatchedIPs = objCCommSett.List_IP.Intersect(pLocalIPs);
                                        int iAnyIPFoundOrNot = pMatchedIPs.Count();
                                        if (iAnyIPFoundOrNot == 0)
                                        {
                                            objCommonTasks.WriteNetAppLog("local ip not found or Any local system ip not found in commsett.txt", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                            m_FileServerInfo.StopThread(false);
                                            try
                                            {
                                                m_WriterWorkerProcess.CancelAsync();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            // No address of this machine is listed, so reading
                                            // stops; this break sits outside the try so it runs
                                            // even when CancelAsync throws.
                                            break;
                                        }
                                        else
                                        {
                                            objCommonTasks.WriteNetAppLog("After list compare some ip found commsett.txt so not exit", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                        }
                                    }
                                    else
                                    {
                                        objCommonTasks.WriteNetAppLog("Local system IP found and write index in ServerCommIP.txt " + strLocalENIP, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                        // Position of this machine's address in List_IP, with 0
                                        // used if it cannot be found.
                                        int iIndex = objCCommSett.List_IP.IndexOf(strLocalENIP);
                                        if (iIndex == -1)
                                        {
                                            iIndex = 0;
                                        }
                                        string strServerCommIPFilePath = strConnectedPath.TrimEnd(new char[] { '\\' }) + "\\ServerCommIP.txt";
                                        // FileMode.Create overwrites any earlier file, and
                                        // BinaryWriter writes the index as a 4-byte little-endian
                                        // Int32, not as text.
                                        using (var writer = new BinaryWriter(File.Open(strServerCommIPFilePath, FileMode.Create)))
                                        {
                                            writer.Write(iIndex);
                                        }
                                    }
                                }
                                else
                                {
                                    objCommonTasks.WriteNetAppLog("CommSett.txt file not read successfully ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while reading or writing these settings files is only
                                // logged; the pass carries on to the bundles.
                                objCommonTasks.WriteNetAppLog("Exception in read COMMSETT.TXT FILE ON LINUX SHARE FOLDER  " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            }
                        }
                        if (bOnlyFirstTimeRead == true)
                        {
                            try
                            {
                                string ruleFile = strFilePathOfAccumulatedLogs.TrimEnd(new char[] { '\\' }) + "\\Sett.ndr";
                                // Cleared before the checks, so even when the rule file is missing
                                // or the copy throws, this block does not run again.
                                bOnlyFirstTimeRead = false;
                                // A local Sett.ndr is kept as is; the share copy is used only to
                                // seed it when it is missing, and File.Copy never overwrites here.
                                if (File.Exists(ruleFile) == false)
                                {
                                    string ruleFileLinuxShare = strConnectedPath.TrimEnd(new char[] { '\\' }) + "\\Sett.ndr";
                                    bool bnCopy = File.Exists(ruleFileLinuxShare);
                                    if (bnCopy == true)
                                    {
                                        File.Copy(ruleFileLinuxShare, ruleFile);
                                        if (File.Exists(ruleFile) == false)
                                        {
                                            objCommonTasks.WriteNetAppLog("Rule File Sett.Ndr does not exist in setting folder.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                            // Skips the rest of this pass, but since the flag is
                                            // already false the next pass goes on to bundle
                                            // processing without the rule file.
                                            continue;
                                        }

                                    }
                                    else
                                    {
                                        objCommonTasks.WriteNetAppLog("Rule File Sett.Ndr does not exist in setting folder.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                        continue;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                objCommonTasks.WriteNetAppLog("Exception in bOnlyFirstTimeRead  " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                            }
                        }
                        // Local staging folder for moved bundles; created on demand so a first run
                        // works with an empty root.
                        string strSourceFullPath = strFilePathOfAccumulatedLogs.TrimEnd(new char[] { '\\' }) + "\\LFSAgent";
                        if (Directory.Exists(strSourceFullPath) == false)
                        {
                            Directory.CreateDirectory(strSourceFullPath);
                        }

                        DirectoryInfo d = new DirectoryInfo(strFullCopyPathAccumulatedLogs);
                        // Only names containing LEP with a .tgz ending are picked up; other files
                        // in AuditLogs are left alone.
                        FileInfo[] Files = d.GetFiles("*LEP*.tgz");

                        // Sorting on date and then time of day gives oldest-created first, so
                        // events are queued in the order the bundles were made.
                        var filesOrderedByCreated = Files
                            .OrderBy(file => file.CreationTime.Date)
                            .ThenBy(file => file.CreationTime.TimeOfDay)
                            .ToList();
                        foreach (FileInfo filetgz in filesOrderedByCreated)
                        {
                            string strSearchFile = filetgz.Name;
                            // The local copy drops "LEP" from its name, e.g. hostLEP01.tgz is
                            // moved as host01.tgz; since the share copy is moved away, the next
                            // GetFiles no longer finds it.
                            strSearchFile = strSearchFile.Replace("LEP", "");
                            string strSourceFullFileNamePath = strSourceFullPath.TrimEnd(new char[] { '\\' }) + "\\" + strSearchFile;

                            string strErrorMsg = "";
                            string folderName = strSourceFullPath.TrimEnd(new char[] { '\\' });

                            // The move takes the bundle off the share, so each bundle is taken and
                            // queued once; a failure fills strErrorMsg.
                            bool bMove = objCommonTasks.MoveRemoteFile(filetgz.FullName, strSourceFullFileNamePath, ref strErrorMsg);
                            if (bMove)
                            {
                                //decompress the file into folder

                                string strOnlyFileWithoutExt = Regex.Replace(strSearchFile, filetgz.Extension, "");
                                string strFullPath = folderName.TrimEnd(new char[] { '\\' }) + "\\" + strOnlyFileWithoutExt;
                                // Any folder left from an earlier unpack of the same name is
                                // deleted first so old logs cannot be read again.
                                if (Directory.Exists(strFullPath))
                                {
                                    Directory.Delete(strFullPath, true);
                                }
                                Directory.CreateDirectory(strFullPath);
                                bool bDecompress = objCommonTasks.DecompressLogTGZFile(m_FileServerInfo.DllCurrentPath, strSourceFullFileNamePath, strFullPath);
                                if (bDecompress)
                                {
                                    // The bundle must hold <name>.log (raw) and <name>i.log
                                    // (interpreted); both must exist and be non-empty before they
                                    // are parsed.
                                    string strNormalLogName = strFullPath.TrimEnd(new char[] { '\\' }) + "\\" + strOnlyFileWithoutExt + ".log";
                                    string strInterpretedLogName = strFullPath.TrimEnd(new char[] { '\\' }) + "\\" + strOnlyFileWithoutExt + "i.log";
                                    //read decompressed file
                                    if (File.Exists(strNormalLogName))
                                    {
                                        if (File.Exists(strInterpretedLogName))
                                        {
                                            FileInfo fiFirst = new FileInfo(strNormalLogName);
                                            FileInfo fiSecond = new FileInfo(strInterpretedLogName);
                                            // A zero-length file in either place skips the bundle;
                                            // its events are lost because the .tgz has already
                                            // been moved off the share.
                                            if (fiFirst.Length > 0 && fiSecond.Length > 0)
                                            {
                                                ReadLinuxLogAndFillQueue(strNormalLogName, strInterpretedLogName);
                                            }
                                            else
                                            {
                                                objCommonTasks.WriteNetAppLog("File Size not greater then 0 of any both File: " + strNormalLogName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                            }
                                        }
                                        else
                                        {
                                            objCommonTasks.WriteNetAppLog("Interpreted File Exist failed so not go to ReadLinuxLogAndFillQueue:- " + strInterpretedLogName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                        }
                                    }
                                    else
                                    {
                                        objCommonTasks.WriteNetAppLog("File Exist failed so not go to ReadLinuxLogAndFillQueue:- " + strNormalLogName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                    }
                                }
                                else
                                {
                                    objCommonTasks.WriteNetAppLog("DecompressLogTGZFile failed for " + strSourceFullFileNamePath, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                }
                            }
                            else
                            {
                                objCommonTasks.WriteNetAppLog("Move Failed: " + strErrorMsg, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                                // A half-written local copy is deleted; the break leaves the
                                // foreach only, so the rest of this batch waits for the next pass.
                                if (File.Exists(strSourceFullFileNamePath))
                                {
                                    File.Delete(strSourceFullFileNamePath);
                                }
                                break;
                            }
                        }
                        // Lists the share again after the batch to decide whether to wait or to
                        // start the next pass at once.
                        d = new DirectoryInfo(strFullCopyPathAccumulatedLogs);
                        Files = d.GetFiles("*LEP*.tgz");

                        // Waits 10 seconds only when nothing is left; if bundles came in
                        // meanwhile, the next pass starts at once.
                        if (Files.Count() == 0)
                        {
                            Thread.Sleep(10000);
                        }
                    }
                    // Forces a collection after each full pass, since every pass reads whole log
                    // files into strings; passes that continue early skip it.
                    GC.Collect();
                } while (m_FileServerInfo.ThreadRunning);
                // Reached when the loop ends through ThreadRunning or a break; when the thread
                // state is stopped, the reader worker is also marked as cancelled.
                if (m_FileServerInfo.ThreadRunning == false)
                {
                    try
                    {
                        m_ReaderWorkerProcess.CancelAsync();
                    }
                    catch (Exception ex)
                    {
                        m_ObjCommonTasks.WriteNetAppLog("M_ReaderWorkerProcessForLinux_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    }
                }
                m_ObjCommonTasks.WriteNetAppLog("Exit M_ReaderWorkerProcessForLinux_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("M_ReaderWorkerProcessForLinux_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }
        }

        /// <summary>
        /// Reads the raw and the interpreted (ausearch -i) logs of one bundle, records grouped by ---- lines,
        /// makes an event of each group and queues the ones that convert
        /// </summary>
        private void ReadLinuxLogAndFillQueue(string str_NormalLogPath, string str_InterpretedLogPath)
        {
            try
            {
                // Keyed by audit serial number; if a serial shows up twice in the interpreted log,
                // the later record wins.
                Dictionary<string, string> pInterpretedEvent = new Dictionary<string, string>();
                // The whole file is read into memory and split on the "----" lines between
                // records; pieces without an audit stamp, such as the empty piece before the first
                // separator, are ignored.
                foreach (string strEvent in Regex.Split(File.ReadAllText(str_InterpretedLogPath), "----"))
                {
                    // Captures the digits after the last colon inside msg=audit(...), e.g.
                    // msg=audit(...:4711) gives key 4711.
                    Match objMatch = Regex.Match(strEvent, @"msg=audit\([^)]*:(\d+)\)");
                    if (objMatch.Success)
                    {
                        pInterpretedEvent[objMatch.Groups[1].Value] = strEvent;
                    }
                }

                foreach (string strRawEvent in Regex.Split(File.ReadAllText(str_NormalLogPath), "----"))
                {
                    Match objMatch = Regex.Match(strRawEvent, @"msg=audit\([^)]*:(\d+)\)");
                    // A raw record is used only when the interpreted log has a record with the
                    // same serial; others are dropped without a log entry.
                    if (!objMatch.Success || !pInterpretedEvent.ContainsKey(objMatch.Groups[1].Value))
                    {
                        continue;
                    }

                    CLinuxEventDetail objCLinuxEventDetail = new CLinuxEventDetail();
                    objCLinuxEventDetail.EventID = objMatch.Groups[1].Value;
                    // Every part is made up front so the converter gets empty lists, not nulls,
                    // when a record has no CWD or PATH lines.
                    objCLinuxEventDetail.SysCall = new CSYSCALL();
                    objCLinuxEventDetail.SysCall.pFieldValuePair = new List<FieldValuePair>();
                    objCLinuxEventDetail.Cwd = new CCWD();
                    objCLinuxEventDetail.pPath = new List<CPATH>();

                    // Fields come from the interpreted form of the record; the raw record is used
                    // below only for its time.
                    foreach (string strLine in Regex.Split(pInterpretedEvent[objCLinuxEventDetail.EventID], "\n"))
                    {
                        // Lines with no ") : " after the audit stamp have no field part and are
                        // skipped.
                        int iIndex = strLine.IndexOf(") : ");
                        if (iIndex < 0)
                        {
                            continue;
                        }
                        // Skips the four characters of ") : "; Trim also drops a trailing '\r'
                        // left by splitting on "\n" alone.
                        string strValue = strLine.Substring(iIndex + 4).Trim();
                        if (strLine.StartsWith("type=SYSCALL"))
                        {
                            // Assigned, not appended, so if a record holds several SYSCALL lines
                            // only the last one counts.
                            objCLinuxEventDetail.SysCall.pFieldValuePair = GetFieldValuePairFromSysCall(strValue);
                        }
                        else if (strLine.StartsWith("type=CWD"))
                        {
                            objCLinuxEventDetail.Cwd.pFieldValuePair = GetFieldValuePairFromCWD(strValue);
                        }
                        else if (strLine.StartsWith("type=PATH"))
                        {
                            // Each PATH line becomes its own CPATH entry, kept in file order.
                            CPATH objCPATH = new CPATH();
                            objCPATH.pFieldValuePair = GetFieldValuePairFromPATH(strValue);
                            objCLinuxEventDetail.pPath.Add(objCPATH);
                        }
                    }

                    //time->Tue Dec  1 10:00:00 2026 of the raw log, in the form the writer turns into 'yyyy-MM-ddTHH:mm:ss'
                    string strDateTime = GetCorrectDateTime(strRawEvent, ":" + objCLinuxEventDetail.EventID + ")").Trim();
                    DateTime dtEvent;
                    // AllowWhiteSpaces accepts the double space before a one-digit day in this
                    // format; if parsing fails, the string is kept unchanged.
                    if (DateTime.TryParseExact(strDateTime, "ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dtEvent))
                    {
                        strDateTime = dtEvent.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    objCLinuxEventDetail.EventDateTime = strDateTime;

                    bool bSkipLocalEvent = false;
                    // bSkipLocalEvent is set by the converter; a null result means the event is
                    // not queued.
                    CEventDetail objEventDetail = ConvertRawEventToEventDetail(objCLinuxEventDetail, ref bSkipLocalEvent, str_NormalLogPath);
                    if (objEventDetail != null)
                    {
                        // Events are queued in raw-log order; one exception in a bundle stops the
                        // rest of it, but events already queued stay.
                        m_pEventDetail.Enqueue(objEventDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only; the caller moves on to the next bundle, and its unpacked files stay
                // on disk.
                m_ObjCommonTasks.WriteNetAppLog("ReadLinuxLogAndFillQueue Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }
        }
    }
}
