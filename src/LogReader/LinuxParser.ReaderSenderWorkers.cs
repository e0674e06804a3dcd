/*
 * Runs the background worker bodies that move audit data for one file server. The filer reader
 * connects to the server's share and copies each XML log into a local AuditLogs folder. It then
 * passes the copy to ObjLogReader for parsing over the shared security SQL connection and deletes
 * the original. Two sender loops push .ini packets from the local Logs folder to a server through
 * CSocketCommunication, and an enable worker reapplies audit rules from Sett.ndr. All the loops
 * stop on m_FileServerInfo.ThreadRunning; each clears its own running flag on exit, and whichever
 * finds the reader, writer and sender flags all clear sets bAllThreadRunning to false.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using ManageOntap;
using System.Text.RegularExpressions;


namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {
        /// <summary>
        /// DoWork body for the filer reader. Each pass of the loop connects to the share, or reuses
        /// strConnection, and prepares the local folders. On the first good pass it also runs the
        /// one-time setup. It then loads the share list and processes the pending XML files in
        /// parallel. Passes repeat while ThreadRunning is true. An exception inside a pass is
        /// logged and re-arms the one-time setup, so the next successful pass runs it again.
        /// </summary>
        private void M_ReaderWorkerProcessForNetApp_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Gates the one-time setup block further down. The per-pass catch sets it back to
                // true, so setup reruns after any failed pass.
                bool bOnlyFirstTimeRead = true;
                WriteStatus("Enter M_ReaderWorkerProcessForNetApp_DoWork");
                m_ObjCommonTasks.WriteNetAppLog("Enetr M_ReaderWorkerProcessForNetApp_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                // An empty strConnection means there is no live share path. The loop reconnects
                // whenever it is empty and reuses it otherwise, as long as the directory still
                // exists.
                string strConnection = "";
                // Set only by a successful CheckOrCreateConnection. A pass whose reused path still
                // exists keeps the earlier true value and goes straight on to processing.
                bool bConnectionSuccessful = false;
                CCommSett objCCommSett = new CCommSett();
                CommonTasks objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);
                // Cleared in the shutdown block below. It is combined with the writer and sender
                // flags to decide whether every worker has stopped.
                m_bReaderThreadRunning = true;
                do
                {
                    try
                    {
                        // Cancellation is checked only at the top of a pass. A pass already
                        // running, including any of its sleeps, finishes before the request is
                        // seen.
                        if (m_ReaderWorkerProcess.CancellationPending)
                        {
                            WriteStatus("Enter m_ReaderWorkerProcess.CancellationPending -> True");
                            break;
                        }
                        // Stays -1 unless CheckOrCreateConnection changes it. A failure with -1 is
                        // reported as a ping failure, and 0 as connecting without access to the
                        // folder.
                        int iErrorCode = -1;
                        if (strConnection == "")
                        {
                            // Starts as the configured server name and is passed by ref, so
                            // CheckOrCreateConnection can return the address or host it actually
                            // used. That value appears in the messages and can fill an empty
                            // configured name.
                            string strIPOrName = m_FileServerInfo.FileServerIPOrName;
                            if (!objCommonTasks.CheckOrCreateConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.LogVolumeName, m_FileServerInfo.DomainName, ref strIPOrName, m_FileServerInfo.DomainUserName, m_FileServerInfo.DomainPassword, ref iErrorCode, ref strConnection))
                            {
                                string strErrorMessage = "";
                                if (iErrorCode == -1)
                                {
                                    strErrorMessage = "Ping Failed  ReaderWorker: " + m_FileServerInfo.FileServerIPOrName + " or " + strIPOrName;
                                }
                                else if (iErrorCode == 0)
                                {
                                    strErrorMessage = "Connection Make But LFSAgent Folder Access Failed With " + m_FileServerInfo.FileServerIPOrName + " or " + strIPOrName;
                                }
                                else if (iErrorCode == 1219)//Multiple Connection with same server error
                                {
                                    // For 1219 the existing connection to the server is closed, so
                                    // the attempt after the wait below can open a fresh one.
                                    m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                                }
                                else
                                {
                                    strErrorMessage = "M_ReaderWorkerProcessForNetApp_DoWork->CheckOrCreateConnection-> FirstAttempt->ErrorCode:" + iErrorCode;

                                }
                                objCommonTasks.WriteNetAppLog(strErrorMessage, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                // Any of the listed codes marks this failure as a logon failure
                                // through m_bIsLogonConnectionFail. A later successful connect
                                // clears the flag again.
                                if (iErrorCode == 1326 || iErrorCode == 86 || iErrorCode == 1330 || iErrorCode == 1331 || iErrorCode == 1327 || iErrorCode == 1325 || iErrorCode == 1324 || iErrorCode == 1323)
                                {
                                    m_bIsLogonConnectionFail = true;
                                }
                                bConnectionSuccessful = false;
                                strConnection = "";
                                // A failed connect waits 120000 ms (two minutes). The continue
                                // then jumps to the while condition, so a stop request ends the
                                // loop after this wait.
                                Thread.Sleep(120000);
                                WriteStatus("Connection with Filer failed -> Error Code -> " + iErrorCode.ToString());
                                continue;
                            }
                            else
                            {
                                objCommonTasks.WriteNetAppLog("GetIP or Host:  " + strIPOrName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                objCommonTasks.WriteNetAppLog("Connection make successfully with " + strConnection, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                WriteStatus("Connection make successfully with -> " + strConnection);
                                m_bIsLogonConnectionFail = false;
                                bConnectionSuccessful = true;
                                // The server name is filled only when it was configured empty. The
                                // \\server\share paths built later then use the resolved address
                                // or host.
                                if (m_FileServerInfo.FileServerIPOrName == "")
                                {
                                    m_FileServerInfo.FileServerIPOrName = strIPOrName;
                                }
                            }

                        }

                        else if (!Directory.Exists(strConnection))
                        {
                            // A reused path that no longer exists is dropped. The next pass
                            // reconnects at once, without the two-minute wait used for failed
                            // connects.
                            objCommonTasks.WriteNetAppLog("Connection not found with " + strConnection, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                            strConnection = "";
                            bConnectionSuccessful = false;
                            WriteStatus("Filer Directory for exist -> " + strConnection);
                            continue;
                        }

                        //Read data from file and process further
                        if (bConnectionSuccessful)
                        {
                            WriteStatus("bConnectionSuccessful -> " + bConnectionSuccessful);
                            try
                            {
                                // The shared security connection is reopened only when its state
                                // reads Closed. Any exception while opening it falls back to
                                // MakeSQLConnection to rebuild it.
                                if (m_SecuritySqlConnection.State.ToString() == "Closed")
                                {
                                    m_SecuritySqlConnection.Open();
                                }
                            }
                            catch (Exception)
                            {
                                MakeSQLConnection();
                            }

                            string strLFSAgentFolder = strConnection.TrimEnd('\\');
                            string strDestinationFolder = m_FileServerInfo.DllCurrentPath;

                            // If the share path cannot be reached, the pass waits 30000 ms and
                            // retries. If the path is reachable but the trimmed folder is missing,
                            // the server's threads are stopped, the writer worker is cancelled and
                            // the loop is left.
                            if (Directory.Exists(strConnection))
                            {
                                if (!Directory.Exists(strLFSAgentFolder))
                                {
                                    objCommonTasks.WriteNetAppLog("M_ReaderWorkerProcess_DoWork->LFSAgent folder access successfully but AuditLogs folder not found. It may have been uninstalled from NetApp FileServer.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                    m_FileServerInfo.StopThread(false);
                                    try
                                    {
                                        // BackgroundWorker.CancelAsync throws when the worker does
                                        // not support cancellation. Swallowing that exception lets
                                        // the break below still run.
                                        m_WriterWorkerProcess.CancelAsync();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    // Leaves the do-while outright. The shutdown block below runs
                                    // only if ThreadRunning is false at that point.
                                    break;
                                }
                            }
                            else
                            {
                                objCommonTasks.WriteNetAppLog("M_ReaderWorkerProcess_DoWork->LFSAgent folder not Access so retry after 30 Second.", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);

                                Thread.Sleep(30000);
                                continue;
                            }
                            if (!Directory.Exists(strDestinationFolder))
                            {
                                Directory.CreateDirectory(strDestinationFolder);
                            }
                            // The local working folders sit under DllCurrentPath, and trimming
                            // avoids a doubled separator. For example, "C:\Agent\" gives
                            // "C:\Agent\AuditLogs", "C:\Agent\DumpData" and
                            // "C:\Agent\DumpData.txt". Each is created only if missing.
                            string strAuditLogFolder = strDestinationFolder.TrimEnd('\\') + "\\AuditLogs";
                            if (!Directory.Exists(strAuditLogFolder))
                            {
                                Directory.CreateDirectory(strAuditLogFolder);
                            }

                            WriteStatus("AuditLogs Folder Created.");


                            string strDumpFolder = strDestinationFolder.TrimEnd('\\') + "\\DumpData";
                            string strDumpFile = strDumpFolder + ".txt";
                            if (!Directory.Exists(strDumpFolder))
                            {
                                Directory.CreateDirectory(strDumpFolder);
                            }
                            if (!File.Exists(strDumpFile))
                            {
                                // Appending an empty string creates DumpData.txt with no content
                                // when it does not exist yet.
                                File.AppendAllText(strDumpFile, "");
                            }

                            // Enter in only one time for Real Time Auditing
                            if (bOnlyFirstTimeRead == true)
                            {
                                // Cleared first, so an exception inside the setup below still
                                // counts as done until the per-pass catch sets it back.
                                bOnlyFirstTimeRead = false;
                                try
                                {
                                    objCommonTasks.WriteNetAppLog("Enter in bOnlyFirstTimeRead", "", OperatingSystem.NetApp, "");
                                    WriteStatus("Enter in bOnlyFirstTimeRead.");
                                    WriteStatus("m_FileServerInfo.ThreadRunning -> " + m_FileServerInfo.ThreadRunning.ToString());

                                    // The marker and excluded-user steps run only while the
                                    // server's ThreadRunning is true. The share, table and enable
                                    // steps after the try run either way.
                                    if (m_FileServerInfo.ThreadRunning == true)
                                    {
                                        // When the INITIALIZE marker is present, start/stop flags
                                        // are set and every pending *.xml on the share is deleted,
                                        // so older logs are discarded. The marker is then removed,
                                        // so this happens once per marker.
                                        if (File.Exists(m_FileServerInfo.DllCurrentPath + "\\INITIALIZE"))
                                        {
                                            m_bSendStart = true;
                                            m_bSendStop = false;

                                            DirectoryInfo objDirectoryInfo = new DirectoryInfo(strLFSAgentFolder);
                                            FileInfo[] objFileInfo = objDirectoryInfo.GetFiles("*.xml");
                                            foreach (FileInfo file in objFileInfo)
                                            {
                                                File.Delete(file.FullName);
                                            }
                                            File.Delete(m_FileServerInfo.DllCurrentPath + "\\INITIALIZE");
                                        }

                                        if (File.Exists(m_FileServerInfo.DllCurrentPath + "\\ExUser.txt") == false)
                                        {
                                            // A missing ExUser.txt is created empty, with its
                                            // handle closed at once. Nothing is loaded into
                                            // IExUser on that pass.
                                            File.Create(m_FileServerInfo.DllCurrentPath + "\\ExUser.txt").Close();
                                        }
                                        else
                                        {
                                            string strFileReadAllText = File.ReadAllText(m_FileServerInfo.DllCurrentPath + "\\ExUser.txt");
                                            // Entries are separated by ':' and appended to
                                            // IExUser, not replaced. For example, "svc1:svc2" adds
                                            // "svc1" and "svc2" and sets bExUser. An empty file
                                            // still yields one empty entry, because Split returns
                                            // a single element.
                                            string[] strFileReadAllTextSplit = strFileReadAllText.Split(':');
                                            if (strFileReadAllTextSplit.Count() > 0)
                                            {
                                                for (int iSplitIndex = 0; iSplitIndex < strFileReadAllTextSplit.Count(); iSplitIndex++)
                                                {
                                                    IExUser.Add(strFileReadAllTextSplit[iSplitIndex]);
                                                    bExUser = true;
                                                }
                                            }

                                        }

                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure in the marker or user-list steps is only logged.
                                    // The share broadcast, table creation and enable-worker start
                                    // below still run.
                                    objCommonTasks.WriteNetAppLog("Exception in bOnlyFirstTimeRead  ", "", OperatingSystem.NetApp, "");
                                }
                                //Fill netApp Broadcast Object
                                objCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, ObjLogReader, m_ObjErrorDetail);

                                // A fresh CSqlDataBase is used here only to ensure that the
                                // security detail table named in the SQL credential settings
                                // exists on the shared connection.
                                CSqlDataBase m_objCSqlDataBase = new CSqlDataBase();

                                m_objCSqlDataBase.CreateSecurityDetailTable(m_SecuritySqlConnection, m_FileServerInfo.ObjSQLCredentialDetail.SecurityTableName, m_ObjErrorDetail);

                                if (m_FileServerInfo.bEnableAuditing == true)
                                {
                                    // The enable worker starts only when it exists and is idle.
                                    // RunWorkerAsync throws on a worker that is already busy.
                                    if (m_EnableAuditWorkerProcess != null && !m_EnableAuditWorkerProcess.IsBusy)
                                    {
                                        WriteStatus("Call Enable Auditing Thread.");
                                        m_EnableAuditWorkerProcess.RunWorkerAsync();
                                    }
                                }
                            }


                            DirectoryInfo dir = new DirectoryInfo(strLFSAgentFolder);
                            // Processing needs ShareInfo.txt. Without it each pass waits 60000 ms
                            // and checks again.
                            if (File.Exists(m_FileServerInfo.DllCurrentPath + "\\ShareInfo.txt") == false)
                            {
                                WriteStatus("ShareInfo.txt not exist . So Auditng will not work. Please make ShareInfo.txt ");
                                Thread.Sleep(60000);
                                continue;
                            }

                            // The share list on ObjLogReader is rebuilt from ShareInfo.txt only
                            // while it is empty. Once filled, it persists across passes.
                            if (ObjLogReader.m_pNetAppShare.Count() == 0)
                            {
                                string strFileReadAllText = File.ReadAllText(m_FileServerInfo.DllCurrentPath + "\\ShareInfo.txt");
                                // Lines are split on CRLF, and each line is
                                // "volume#junction#share". The list is reset and lines are parsed
                                // only when the first line has exactly three '#' fields. For
                                // example, "vol1#/vol1#data" on server srv gives volume "vol1",
                                // junction "/vol1", share "data" and full path "\\srv\data".
                                string[] strlist = Regex.Split(strFileReadAllText, "\r\n");
                                List<string> strMultiShareCheck = new List<string>();
                                bool bMultiShareMapped = false;
                                ObjLogReader.bIsMultiShareMapped = false;
                                if (strlist.Count() > 0)
                                {
                                    if (strlist[0].Split('#').Count() == 3)
                                    {
                                        ObjLogReader.m_pNetAppShare = new List<NetAppShare>();
                                    }
                                }
                                for (int iLineIndex = 0; iLineIndex < strlist.Count(); iLineIndex++)
                                {
                                    if (strlist[iLineIndex] != "")
                                    {
                                        // The format check uses the first line for every line. A
                                        // later line with fewer fields would throw at the [1]
                                        // index below, and the per-pass catch would handle it.
                                        if (strlist[0].Split('#').Count() == 3)
                                        {

                                            // strMultiShareCheck records the volumes already seen.
                                            // The first line for a volume creates its share entry.
                                            // A later line for the same volume adds no entry; it
                                            // only raises the multi-share flags.
                                            if (!strMultiShareCheck.Contains(strlist[iLineIndex].Split('#')[0].Trim()))
                                            {
                                                strMultiShareCheck.Add(strlist[iLineIndex].Split('#')[0].Trim());
                                                NetAppShare objNetAppShare = new NetAppShare();
                                                objNetAppShare.strNetAppVolPath = strlist[iLineIndex].Split('#').First().Trim();
                                                objNetAppShare.junction_path = strlist[iLineIndex].Split('#')[1].Trim();
                                                objNetAppShare.strNetAppShareName = strlist[iLineIndex].Split('#').Last().Trim();
                                                //Folder full path
                                                objNetAppShare.strNetAppShareFullPath = @"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + objNetAppShare.strNetAppShareName;
                                                if (!ObjLogReader.m_pNetAppShare.Contains(objNetAppShare)) // for not fill duplicate values
                                                {
                                                    ObjLogReader.m_pNetAppShare.Add(objNetAppShare);
                                                }
                                            }
                                            else
                                            {
                                                bMultiShareMapped = true;
                                                ObjLogReader.bIsMultiShareMapped = true;

                                            }
                                        }
                                    }
                                }
                                // When a volume had several lines, every share gets pMultiShare,
                                // listing \\server\share for every line with its volume, the first
                                // included. For example, "vol1#/a#s1" and "vol1#/b#s2" give one
                                // share s1 with pMultiShare "\\srv\s1" and "\\srv\s2".
                                if (bMultiShareMapped == true)
                                {
                                    for (int iIndex = 0; iIndex < ObjLogReader.m_pNetAppShare.Count(); iIndex++)
                                    {
                                        List<string> pMultiSharePaths = new List<string>();
                                        for (int iLineIndex = 0; iLineIndex < strlist.Count(); iLineIndex++)
                                        {
                                            if (strlist[iLineIndex] != "")
                                            {
                                                if (ObjLogReader.m_pNetAppShare[iIndex].strNetAppVolPath == strlist[iLineIndex].Split('#')[0].Trim())
                                                {
                                                    pMultiSharePaths.Add(@"\\" + m_FileServerInfo.FileServerIPOrName + @"\" + strlist[iLineIndex].Split('#').Last().Trim());
                                                }
                                            }
                                        }
                                        ObjLogReader.m_pNetAppShare[iIndex].pMultiShare = pMultiSharePaths;
                                    }
                                }
                            }
                            // If no share could be built, the pass waits 60000 ms and tries again.
                            if (ObjLogReader.m_pNetAppShare.Count() == 0)
                            {
                                WriteStatus("Total NetApp Share Count is Zero ");
                                System.Threading.Thread.Sleep(60000);
                                continue;
                            }
                            else
                            {
                                WriteStatus("Total NetApp Share Count is -> " + ObjLogReader.m_pNetAppShare.Count().ToString());
                                List<string> DeleteFileList = new List<string>();

                                FileInfo[] files;
                                List<FileInfo> filteredFiles;
                                // The pattern "*.xml*" also matches names that continue after
                                // ".xml". Ordering by creation date and then time of day processes
                                // the oldest files first.
                                files = dir.GetFiles("*.xml*");

                                filteredFiles = files.OrderBy(file => file.CreationTime.Date).ThenBy(file => file.CreationTime.TimeOfDay).ToList();
                                int iTotalLogFileCount = filteredFiles.Count();
                                // More than 3 files allow 3 parallel readers. Two or fewer use 1
                                // reader, after a 1 s pause. Exactly 3 leaves m_ReaderThreadCount
                                // at whatever value it already held.
                                if (iTotalLogFileCount > 3)
                                {
                                    m_ReaderThreadCount = 3;
                                }
                                else if (iTotalLogFileCount <= 2)
                                {
                                    m_ReaderThreadCount = 1;

                                    System.Threading.Thread.Sleep(1000);
                                }

                                // AuditLogs is emptied before copying. File.Copy without overwrite
                                // would otherwise throw on a file left behind by an earlier pass.
                                var dirInfo = Directory.EnumerateFiles(strAuditLogFolder.TrimEnd('\\'));
                                if (dirInfo.Count() > 0)
                                {
                                    foreach (var item in dirInfo)
                                    {
                                        File.Delete(item);
                                    }
                                }

                                int iReadFileCount = 0;
                                ParallelOptions parallelOptionsForReadFile = new ParallelOptions();
                                parallelOptionsForReadFile.MaxDegreeOfParallelism = m_ReaderThreadCount;
                                // Each file is copied into AuditLogs, the copy is parsed by
                                // ReadXMLFileFirst on the shared SQL connection, and the original
                                // is deleted from the share. Up to m_ReaderThreadCount files run
                                // at once, which is why the counter uses Interlocked. An exception
                                // before the delete leaves the original on the share for the next
                                // pass.
                                Parallel.ForEach(filteredFiles, parallelOptionsForReadFile, (file, state) =>
                                { 
                                    try
                                    {
                                        Interlocked.Increment(ref iReadFileCount);
                                        WriteStatus(file.FullName + ":Started Reading. && objLinuxParserEchangeInfo.iTotalLogFileCount ==>" + iTotalLogFileCount);
                                        File.Copy(file.FullName, strAuditLogFolder + "\\" + file.Name);
                                        WriteStatus("Copy File <--" + strLFSAgentFolder + "\\" + file.Name + " --> " + strAuditLogFolder);
                                        ObjLogReader.ReadXMLFileFirst(m_SecuritySqlConnection, strAuditLogFolder + "\\" + file.Name, m_FileServerInfo);

                                        // The original is deleted only after parsing returns. A
                                        // failed delete is ignored, and the file is seen again on
                                        // the next pass.
                                        if (File.Exists(file.FullName))
                                        {
                                            try
                                            {
                                                File.Delete(file.FullName);
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                        else
                                        {
                                            objCommonTasks.WriteNetAppLog("Delete File Failed from LFSAgent :" + file.FullName, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                            WriteStatus("Delete File Failed from LFSAgent :" + file.FullName);
                                        }

                                    }
                                    catch (Exception)
                                    {
                                    }

                                   
                                }
                               );
                            }
                        }
                        // Every pass that reaches this point calls Dispose(true) on this object
                        // and forces a full garbage collection before the loop condition is
                        // checked.
                        Dispose(true);
                        GC.SuppressFinalize(this);
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        WriteStatus("Exit form Reader Parallel.");
                    }
                    catch (Exception ex)
                    {
                        WriteStatus("Exit form Reader Parallel.");
                        m_ObjCommonTasks.WriteNetAppLog(" Internal error in Reader : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                        // An error anywhere in the pass is logged, and the one-time setup is
                        // re-armed for the next pass.
                        bOnlyFirstTimeRead = true;
                    }
                } while (m_FileServerInfo.ThreadRunning == true);

                // After the loop, the reader cancels its own worker and clears its flag. If the
                // writer and sender flags are already clear too, bAllThreadRunning becomes false,
                // so whichever worker stops last records that all have stopped.
                if (m_FileServerInfo.ThreadRunning == false)
                {
                    try
                    {
                        WriteStatus("Reader Worker Process m_FileServerInfo.ThreadRunning -> False .");

                        WriteStatus("Reader Worker Process m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("Reader Worker Process m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("Reader Worker Process m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("Reader Worker Process m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        m_ReaderWorkerProcess.CancelAsync();
                        m_bReaderThreadRunning = false;
                        if (m_bReaderThreadRunning == false && m_bWriterThreadRunning == false && m_bSenderThreadRunning == false)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_ObjCommonTasks.WriteNetAppLog("M_ReaderWorkerProcessForNetApp_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    }
                }
                WriteStatus("Exit M_ReaderWorkerProcessForNetApp_DoWork ");
                m_ObjCommonTasks.WriteNetAppLog("Exit M_ReaderWorkerProcessForNetApp_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            catch (Exception ex)
            {
                // Any failure outside the per-pass handling is logged with an empty server name
                // and error path.
                m_ObjCommonTasks.WriteNetAppLog("Exception in m_ReaderWorkerProcessForNetApp_Dowork   " + ex.Message, "", OperatingSystem.NetApp, "");
            }
        }
        /// <summary>
        /// DoWork body for the Linux sender. Each pass sends every non-empty .ini file in Logs,
        /// oldest first, and deletes each one after a successful send. The first failed send ends
        /// the pass, so later files wait and keep their order. The loop condition is checked after
        /// the body, so at least one pass always runs.
        /// </summary>
        private void M_SenderWorkerProcessForLinux_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

               
                    m_ObjCommonTasks.WriteNetAppLog("Enetr M_SenderWorkerProcessForLinux_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);

                do
                {
                    try
                    {
                        #region "Read & Send Data From XmlLog"
                        // Logs under DllCurrentPath is created if missing, so the listing below
                        // never fails for lack of the folder.
                        string strXmlLogFolderPath = m_FileServerInfo.DllCurrentPath + @"\Logs";
                        if (!Directory.Exists(strXmlLogFolderPath))
                        {
                            Directory.CreateDirectory(strXmlLogFolderPath);
                        }
                        DirectoryInfo dir = new DirectoryInfo(strXmlLogFolderPath);
                        FileInfo[] files = dir.GetFiles("*.ini");
                        List<FileInfo> filteredFiles = files.OrderBy(file => file.CreationTime.Date).ThenBy(file => file.CreationTime.TimeOfDay).ToList();


                        foreach (FileInfo file in filteredFiles)
                        {
                            // The file named by m_strCurrentlyMovingFilePath is skipped.
                            // Zero-length files are skipped too and stay in the folder.
                            if (m_strCurrentlyMovingFilePath != file.FullName)
                            {
                                if (File.Exists(file.FullName) == true)//Check file exist or not
                                {
                                    FileInfo objFileInfo = new FileInfo(file.FullName);
                                    if (objFileInfo.Length > 0)
                                    {
                                        try
                                        {
                                            CSocketCommunication objCSocketCommunication = new CSocketCommunication();
                                            int iNoOfBytes = -1;

                                            FileInfo iFileInfo = new FileInfo(file.FullName);
                                            // The file length is cast to int and sent as the byte
                                            // count alongside the full file contents read just
                                            // below.
                                            iNoOfBytes = (int)iFileInfo.Length;
                                            byte[] packet = File.ReadAllBytes(file.FullName);

                                            // The file is deleted only when SendLogToServer
                                            // returns true. On false it stays and is retried on a
                                            // later pass.
                                            bool bIsSend = objCSocketCommunication.SendLogToServer(m_FileServerInfo, iNoOfBytes, packet);
                                            if (bIsSend == true)
                                            {
                                                if (File.Exists(file.FullName))//Delete All Already Sent XML
                                                {
                                                    File.Delete(file.FullName);
                                                }
                                            }
                                            else
                                            {
                                                // Stops the remaining files of this pass after the
                                                // first failed send.
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception while reading or sending one file is
                                            // discarded, and the loop moves on to the next file.
                                            string strMessage = ex.Message;
                                        }
                                    }
                                }
                            }
                        }

                        // The folder is listed again after sending. An empty folder waits 30000
                        // ms; otherwise the wait is 5000 ms.
                        dir = new DirectoryInfo(strXmlLogFolderPath);
                        files = dir.GetFiles("*.ini");
                        if (files.Count() == 0)
                        {
                            System.Threading.Thread.Sleep(30000);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                        GC.Collect();


                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failure in one pass is logged, and the loop continues if ThreadRunning
                        // is still true.
                        m_ObjCommonTasks.WriteNetAppLog("Internal error in Sender : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    }

                } while (m_FileServerInfo.ThreadRunning == true);
                
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("M_SenderWorkerProcessForLinux_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }

            m_ObjCommonTasks.WriteNetAppLog("Exit M_SenderWorkerProcessForLinux_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
        }
        /// <summary>
        /// DoWork body for the filer sender. It checks ThreadRunning at the top of each pass and
        /// before each file. Each non-empty .ini file, apart from the one being moved, is read
        /// fully and deleted, and only then sent. A packet whose send fails is appended to
        /// EventinfoTemp.ini in the same folder, so a later pass lists it again as an .ini file.
        /// </summary>
        private void M_SenderWorkerProcessForNetApp_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                m_bSenderThreadRunning = true;
                WriteStatus("Enter in  M_SenderWorkerProcessForNetApp_DoWork ");
                if (m_FileServerInfo != null)
                {
                    if (m_ObjCommonTasks == null)
                    {
                        // A missing CommonTasks is created with the parameterless constructor. The
                        // loop and the shutdown steps run only when m_FileServerInfo is set.
                        m_ObjCommonTasks = new CommonTasks();
                    }
                
                        do
                        {
                            if (m_FileServerInfo.ThreadRunning == false)
                            {
                                WriteStatus("M_SenderWorkerProcessForNetApp_DoWork m_FileServerInfo.ThreadRunning -> False ");
                                break;
                            }
                            #region "Read & Send Data From XmlLog"

                            string strXmlLogFolderPath = m_FileServerInfo.DllCurrentPath + @"\Logs";
                            if (!Directory.Exists(strXmlLogFolderPath))
                            {
                                Directory.CreateDirectory(strXmlLogFolderPath);
                            }
                            DirectoryInfo dir = new DirectoryInfo(strXmlLogFolderPath);
                            FileInfo[] files = dir.GetFiles("*.ini");
                            List<FileInfo> filteredFiles = files.OrderBy(file => file.CreationTime.Date).ThenBy(file => file.CreationTime.TimeOfDay).ToList();
                            foreach (FileInfo file in filteredFiles)
                            {
                                if (m_FileServerInfo.ThreadRunning == false)
                                {
                                    break;
                                }
                                if (m_strCurrentlyMovingFilePath != file.FullName)
                                {
                                    if (File.Exists(file.FullName) == true)//Check file exist or not
                                    {
                                        FileInfo objFileInfo = new FileInfo(file.FullName);
                                        if (objFileInfo.Length > 0)
                                        {
                                            try
                                            {
                                                CSocketCommunication objCSocketCommunication = new CSocketCommunication();
                                                int iNoOfBytes = -1;
                                                FileInfo iFileInfo = new FileInfo(file.FullName);
                                                iNoOfBytes = (int)iFileInfo.Length;
                                                byte[] packet = File.ReadAllBytes(file.FullName);

                                                if (File.Exists(file.FullName))
                                                {
                                                    try
                                                    {
                                                        // The delete is taken under
                                                        // ObjLogReader.thisLockForEventInfo, so it is
                                                        // serialized with any other code that holds the same
                                                        // lock object.
                                                        lock (ObjLogReader.thisLockForEventInfo)
                                                        {
                                                            File.Delete(file.FullName);
                                                        }
                                                        bool bIsSend = objCSocketCommunication.SendLogToServer(m_FileServerInfo, iNoOfBytes, packet);
                                                        if (!bIsSend)
                                                        {
                                                            // On a failed send, BinaryWriter appends a 4-byte
                                                            // little-endian length followed by the packet bytes.
                                                            // FileMode.Append creates the file when it is
                                                            // missing. For example, a 120-byte packet adds 124
                                                            // bytes.
                                                            using (BinaryWriter binardatafile = new BinaryWriter(File.Open(strXmlLogFolderPath + @"\EventinfoTemp.ini", FileMode.Append)))
                                                            {
                                                                binardatafile.Write(iNoOfBytes);
                                                                byte[] eventlogbytearray = packet;
                                                                binardatafile.Write(eventlogbytearray);
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                string strMessage = ex.Message;
                                            }
                                        }
                                    }
                                }
                            }

                            dir = new DirectoryInfo(strXmlLogFolderPath);
                            files = dir.GetFiles("*.ini");
                            // The wait depends on the files left: none waits 30000 ms, 1 or 2 wait
                            // 5000 ms, and 3 or more start the next pass with no wait.
                            if (files.Count() == 0)
                            {
                                System.Threading.Thread.Sleep(30000);
                            }
                            else
                            if (files.Count() < 3)
                            {
                                System.Threading.Thread.Sleep(5000);
                            }
                            GC.Collect();


                            #endregion
                        } while (m_FileServerInfo.ThreadRunning == true);
                    


                    // Same shutdown bookkeeping as the reader. The sender cancels its worker and
                    // clears its flag, and the last worker to stop sets bAllThreadRunning to
                    // false.
                    if (m_FileServerInfo.ThreadRunning == false)
                    {
                        try
                        {
                            WriteStatus("Sender Worker Process m_FileServerInfo.ThreadRunning -> False .");
                            WriteStatus("Sender Worker Process m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                            WriteStatus("Sender Worker Process m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                            WriteStatus("Sender Worker Process m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                            WriteStatus("Sender Worker Process m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                            m_SenderWorkerProcess.CancelAsync();
                            m_bSenderThreadRunning = false;
                            if (m_bReaderThreadRunning == false && m_bWriterThreadRunning == false && m_bSenderThreadRunning == false)
                            {
                                m_FileServerInfo.bAllThreadRunning = false;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("M_SenderWorkerProcessForLinux_DoWork Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }

            m_ObjCommonTasks.WriteNetAppLog("Exit M_SenderWorkerProcessForLinux_DoWork ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
        }

        /// <summary>
        /// Runs a single pass each time it is started, with no loop. If Sett.ndr exists and
        /// bIsNotFileUsing reports it free, a CheckRuleFileUpdate result of true reloads the rules
        /// into m_ObjCRulesData and refreshes the shares. Audit status is then computed with
        /// EnableSecurityTabAuditng and applied with EnableAuditing when the list is non-empty. Any
        /// exception is swallowed.
        /// </summary>
        private void M_EnableWorkerProcessForNetApp_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                WriteStatus("Enter in M_EnableWorkerProcessForNetApp_DoWork");
                    string strPath = m_FileServerInfo.DllCurrentPath + @"\Sett.ndr";
                    if (File.Exists(strPath))
                    {
                        bool bFileNotInUsage = m_ObjCCReadRules.bIsNotFileUsing(strPath);
                        if (bFileNotInUsage)
                        {
                            if (m_ObjCCReadRules.CheckRuleFileUpdate(strPath))
                            {
                                NetAppApi netAppApi = new NetAppApi();
                                List<CAuditEnableStatus> objAuditEnableStatusNetApp = new List<CAuditEnableStatus>();
                                m_ObjCRulesData = m_ObjCCReadRules.ReadRules(strPath);
                            m_ObjCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, ObjLogReader, m_ObjErrorDetail);

                            objAuditEnableStatusNetApp = m_ObjCommonTasks.EnableSecurityTabAuditng(false, m_ObjCRulesData, m_FileServerInfo, ObjLogReader);
                            if (objAuditEnableStatusNetApp.Count > 0)
                            {
                                WriteStatus("Start EnableAuditing");
                                
                                    m_ObjCommonTasks.EnableAuditing(m_FileServerInfo, objAuditEnableStatusNetApp);
                                
                            }
                        }
                            else if (m_ObjCRulesData != null && CheckTimeIntervalInMin(10, ref dLastWriteTime))
                            {
                                    NetAppApi netAppApi = new NetAppApi();
                                    List<CAuditEnableStatus> objAuditEnableStatusNetApp = new List<CAuditEnableStatus>();
                                m_ObjCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, ObjLogReader, m_ObjErrorDetail);
                                objAuditEnableStatusNetApp = m_ObjCommonTasks.EnableSecurityTabAuditng(false, m_ObjCRulesData, m_FileServerInfo, ObjLogReader);
                                if (objAuditEnableStatusNetApp.Count > 0)
                                {
                                    WriteStatus("Start EnableAuditing");
                                    m_ObjCommonTasks.EnableAuditing(m_FileServerInfo, objAuditEnableStatusNetApp);
                                }
                            }
                        else if (File.Exists(m_FileServerInfo.DllCurrentPath + @"\ShareInfo.txt"))
                            {
                                if (CheckTimeIntervalInMin(10, ref dLastWriteTime))
                                {
                                    m_ObjCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, ObjLogReader, m_ObjErrorDetail);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing Sett.ndr is logged and nothing else happens on this run.
                        m_ObjCommonTasks.WriteNetAppLog("Rule File sett.ndr file path not found from Write thread", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    }
            }
            catch
            {

            }
        }
    }
}
