/*
 * Runs a NetApp event writer loop that drains a shared queue of CEventDetail records until the
 * thread is stopped and the queue is empty, or until the Logs folder disappears. Before the loop
 * it creates the DumpData, EventDetail and Logs folders, and it replays saved SecurityDetail files
 * while the security SQL connection is open. Each pass reloads rules when due and refills an empty
 * queue from saved .netapp dump files. It then copies the whole queue under a lock into a batch
 * and hands the batch to TrackChanges. Finally it parses each event's .ndr line in parallel,
 * applies rules and may send the event onward. State shared across passes and threads includes
 * m_pEventDetail, m_FileServerInfo, m_ObjCRulesData and m_WriterThreadCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace LogReader
{
    public partial class CLogReader: IDisposable
    {
        /// <summary>
        /// Blocks the caller until the loop exits. m_ReaderWorkerProcess is cancelled only when the
        /// Logs folder vanishes, and ObjLogReader supplies ParseCommand for every event. An
        /// exception that escapes the setup steps is logged, followed by a 30 second wait and a
        /// return.
        /// </summary>
        public void WriteNetAppData(BackgroundWorker m_ReaderWorkerProcess, FileServerInfo ObjFileServerInfo, CLogReader ObjLogReader, ErrorDetail ObjErrorDetail)
        {
            try
            {
                // Seeds the shared helper's DLL path only while it is still empty, so a path
                // already set by an earlier call is kept.
                if (m_ObjCommonTasks.m_strCurrentDllPath == "")
                {
                    m_ObjCommonTasks.m_strCurrentDllPath = ObjFileServerInfo.DllCurrentPath;
                }

                // A null argument keeps whatever m_FileServerInfo already holds from earlier use.
                if (ObjFileServerInfo != null)
                {
                    m_FileServerInfo = ObjFileServerInfo;
                }

               

                // The folder and the text file sit side by side, so a DllCurrentPath of C:\App
                // gives C:\App\DumpData and C:\App\DumpData.txt. Because the file is created here,
                // a later rule reload finds it and sets bDataDump to true unless the file has been
                // removed.
                var strDataDumpPath = m_FileServerInfo.DllCurrentPath + "\\DumpData";
                var strDataDumpFile = strDataDumpPath + ".txt";
                if (!Directory.Exists(strDataDumpPath))
                {
                    Directory.CreateDirectory(strDataDumpPath);
                }

                if (File.Exists(strDataDumpFile) == false)
                {
                    // Appending an empty string creates the file when it is missing and leaves an
                    // existing file's contents untouched.
                    File.AppendAllText(strDataDumpFile, "");
                }


                // Saved security detail files are replayed only when the security SQL connection
                // reports the Open state.
                if (m_SecuritySqlConnection != null && m_SecuritySqlConnection.State.ToString() == "Open")
                {
                    DirectoryInfo dir = new DirectoryInfo(m_FileServerInfo.DllCurrentPath + "\\EventDetail");
                    if (dir.Exists)
                    {
                        FileInfo[] files = dir.GetFiles();
                        // Orders files by the calendar day they were created, then by the time of
                        // day of their last write, so files from the same day follow write order
                        // rather than creation order.
                        List<FileInfo> lstFiles = files.OrderBy(file => file.CreationTime.Date)
                            .ThenBy(file => file.LastWriteTime.TimeOfDay)
                            .ToList();
                        foreach (FileInfo file in lstFiles)
                        {
                            // The connection state is checked again for each file, so if it closes
                            // midway the remaining files are skipped for this call. Only names
                            // starting with SecurityDetail are replayed.
                            if (m_SecuritySqlConnection != null &&
                                m_SecuritySqlConnection.State.ToString() == "Open" &&
                                file.Name.StartsWith("SecurityDetail"))
                            {
                                //Dump From Folder File
                                ReadSecuityDetailFromFolder(file.FullName);
                            }
                        }
                    }
                }
                
                // Creates EventDetail even when the replay above was skipped because the
                // connection was closed, so the folder exists on later runs.
                if (!Directory.Exists(m_FileServerInfo.DllCurrentPath + "\\EventDetail"))
                {
                    Directory.CreateDirectory(m_FileServerInfo.DllCurrentPath + "\\EventDetail\\");
                }
                

                // Repeats the DumpData folder and DumpData.txt checks from above. Both were just
                // created, so these steps act only if something removed them in between.
                var strDumpFolderPath = m_FileServerInfo.DllCurrentPath + "\\DumpData";
                if (!Directory.Exists(strDumpFolderPath))
                {
                    Directory.CreateDirectory(strDumpFolderPath);
                }

                if (File.Exists(strDataDumpFile) == false)
                {
                    File.AppendAllText(strDataDumpFile, "");
                }

                if (ObjFileServerInfo != null)
                {
                    m_FileServerInfo = ObjFileServerInfo;
                }

                 // The Logs folder holds the per-computer .ndr files read in the parallel loop,
                 // and its disappearance later is the signal to stop.
                 var strLogsPath = m_FileServerInfo.DllCurrentPath + "\\Logs"; ;
                 if (!Directory.Exists(strLogsPath))
                {
                    Directory.CreateDirectory(strLogsPath);
                }
                 // These two ini paths are passed to TrackChanges on every pass. TrimEnd keeps the
                 // result from ending up with a doubled backslash.
                 var m_strFileDumpName = strLogsPath.TrimEnd('\\') + "\\EventInfo.ini";
                 var m_strFileDumpNameTemp = strLogsPath.TrimEnd('\\') + "\\EventinfoTemp1.ini";
                 // A separate CommonTasks bound to the current path logs dump-record failures and
                 // is passed to TrackChanges, while m_ObjCommonTasks handles the other logging.
                 CommonTasks objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);

                DateTime dtTimerLastAccessTime = DateTime.Now;
                CEventDetail ObjEventDetail = new CEventDetail();
                CEventDetail ObjTempEventDetail = new CEventDetail();
                CEventDetail ObjTempEventDetail2 = new CEventDetail();
                DateTime dtTime = DateTime.MinValue;
                int iEventCount = 0;
                // Remembers that an empty-queue pass ran in dump mode, so that one more drain of
                // the dump folder happens after dump mode is switched off.
                bool bDataFromFolder = false;
                // Each pass sits inside its own try, so an error is logged and the next pass
                // starts without leaving the loop.
                while (true)
                {
                    try
                    {
                        
                        
                        // Stopping needs both a cleared ThreadRunning flag and a null or empty
                        // queue. If the thread is stopped while events remain, passes continue
                        // until they are written.
                        if (m_FileServerInfo.ThreadRunning == false)
                        {
                            if (m_pEventDetail == null)
                            {
                                break;
                            }

                            if (m_pEventDetail.Count == 0)
                            {
                                break;
                            }
                        }

                        // For Rules Reloads
                        if (CheckTimeIntervalInSec(15) || m_ObjCRulesData.pRule == null)
                        {
                            // Rules are reloaded when CheckTimeIntervalInSec(15) reports the
                            // interval has passed or no rule is loaded yet, and only if the rule
                            // file is not in use and CheckRuleFileUpdate reports a change. A
                            // reload also refreshes the share, recomputes bDataDump from
                            // DumpData.txt and starts the audit thread only when auditing is
                            // enabled. Any error is swallowed so the writer keeps the current
                            // rules.
                            try
                            {
                                
                                var strFilePath = m_FileServerInfo.DllCurrentPath + "\\Sett.ndr";
                                if (File.Exists(strFilePath))
                                {
                                    bool bIsNotFileUse = m_ObjCCReadRules.bIsNotFileUsing(strFilePath);
                                    if (bIsNotFileUse)
                                    {
                                        bool bRuleChanged = m_ObjCCReadRules.CheckRuleFileUpdate(strFilePath);
                                        if (bRuleChanged)
                                        {
                                            //Read rules
                                            m_ObjCRulesData = m_ObjCCReadRules.ReadRules(strFilePath);
                                            m_ObjCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, this, m_ObjErrorDetail);

                                            if (File.Exists(m_FileServerInfo.DllCurrentPath + "\\DumpData.txt") == true)
                                            {
                                                m_FileServerInfo.bDataDump = true;
                                            }
                                            else
                                            {
                                                m_FileServerInfo.bDataDump = false;
                                            }

                                            if (m_FileServerInfo.bEnableAuditing == true)
                                            {
                                                LinuxParser.CallAuditEnableThread();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A missing rule file is logged each time the check fires, and
                                    // processing goes on with the rules already loaded.
                                    m_ObjCommonTasks.WriteNetAppLog(
                                        "Rule File sett.ndr file path not found from Write thread",
                                        m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp,
                                        m_FileServerInfo.str_ErrorFilePath);
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                        

                        // Set when a dump drain stops at its file limit, or from inside the
                        // parallel loop. When set, the idle sleeps are skipped so the next pass
                        // starts at once.
                        bool bBreakFor = false;
                        
                        // Removing the Logs folder stops the writer. It marks the thread stopped,
                        // requests cancellation of the background worker with any error ignored,
                        // and leaves the loop.
                        if (!Directory.Exists(strLogsPath))
                        {
                            m_FileServerInfo.StopThread(false);
                            try
                            {
                                m_ReaderWorkerProcess.CancelAsync();
                            }
                            catch
                            {
                                // ignored
                            }

                            break;
                        }
                        // Until the queue object exists, the writer polls once a second.
                        if (m_pEventDetail == null)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        if (m_pEventDetail.Count == 0)
                        {

                            // In dump mode an empty queue is refilled from saved .netapp files in
                            // DumpData, oldest creation first. Unlike the else branch, this branch
                            // does not continue, so enqueued records are dequeued and written in
                            // the same pass.
                            if (m_FileServerInfo.bDataDump == true)
                            {
                                int iFileCount = 0;
                                bDataFromFolder = true;
                                
                                DirectoryInfo dir = new DirectoryInfo(strDataDumpPath);
                                FileInfo[] files = dir.GetFiles("*.netapp");
                                List<FileInfo> lstFiles = files.OrderBy(file => file.CreationTime.Date)
                                    .ThenBy(file => file.CreationTime.TimeOfDay)
                                    .ToList();

                                foreach (FileInfo file in lstFiles)
                                {

                                    // The count rises before the limit check, so a pass reads 51
                                    // files at most. With 60 files, files 1 to 51 are read and
                                    // deleted and bBreakFor is set, leaving 9 for a later pass.
                                    iFileCount += 1;

                                    string strData = File.ReadAllText(file.FullName);

                                    // A file can hold many records split by the Macro.SEPRATOR
                                    // pattern. Only non-empty pieces ending in </netapp> are
                                    // treated as records.
                                    string[] strEventXmlArray = Regex.Split(strData, Macro.SEPRATOR);
                                    for (int iTot = 0; iTot < strEventXmlArray.Count(); iTot++)
                                    {

                                        if (strEventXmlArray[iTot] != "" && strEventXmlArray[iTot].EndsWith("</netapp>"))
                                        {
                                            XmlSerializer serializer1 = new XmlSerializer(typeof(CEventDetail));
                                            try
                                            {
                                            // Every ampersand is escaped before parsing so a raw &
                                            // does not make the XML invalid. A record that fails
                                            // to deserialize is logged and skipped, and the rest
                                            // of the file is still read.
                                            using (StringReader reader1 = new StringReader(strEventXmlArray[iTot].Replace("&", "&amp;")))
                                            {
                                                m_pEventDetail.Enqueue((CEventDetail)serializer1.Deserialize(reader1));
                                            }
                                            }
                                            catch (Exception exDeserialize)
                                            {
                                                objCommonTasks.WriteNetAppLog("Dump record not read: " + exDeserialize.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                                            }
                                        }


                                    }
                                    // The file is deleted once all its pieces are handled,
                                    // including pieces that failed to parse.
                                    File.Delete(file.FullName);
                                    

                                    if (iFileCount > 50)
                                    {
                                        bBreakFor = true;
                                        break;
                                    }
                                }



                                // Waits a second only when nothing was enqueued and the drain was
                                // not cut short, so queued records are written without delay.
                                if (m_pEventDetail.Count == 0 && bBreakFor == false)
                                {
                                    
                                    Thread.Sleep(1000);

                                }

                            }
                            else
                            {
                                // Runs one last drain of the dump folder on the first empty pass
                                // after dump mode is turned off. Here a deserialize error is not
                                // caught per record: it goes to the pass-level catch, and that
                                // file is not deleted.
                                if (bDataFromFolder == true)
                                {
                                    int iFileCount = 0;
                                  


                                    DirectoryInfo dir = new DirectoryInfo(strDataDumpPath);
                                    FileInfo[] files = dir.GetFiles("*.netapp");
                                    List<FileInfo> lstFiles = files.OrderBy(file => file.CreationTime.Date)
                                        .ThenBy(file => file.CreationTime.TimeOfDay)
                                        .ToList();

                                    foreach (FileInfo file in lstFiles)
                                    {


                                        string strData = File.ReadAllText(file.FullName);

                                        string[] strEventXmlArray = Regex.Split(strData, Macro.SEPRATOR);
                                        for (int iTot = 0; iTot < strEventXmlArray.Count(); iTot++)
                                        {

                                            if (strEventXmlArray[iTot] != "" && strEventXmlArray[iTot].EndsWith("</netapp>"))
                                            {
                                                XmlSerializer serializer1 = new XmlSerializer(typeof(CEventDetail));
                                                using (StringReader reader1 =
                                                    new StringReader(strEventXmlArray[iTot].Replace("&", "&amp;")))
                                                {
                                                    m_pEventDetail.Enqueue(
                                                        (CEventDetail) serializer1.Deserialize(reader1));
                                                }
                                            }


                                        }

                                        File.Delete(file.FullName);
                                        // The flag clears only after a file is processed, so with
                                        // an empty folder it stays set and the drain is tried
                                        // again on the next empty pass.
                                        bDataFromFolder = false;

                                        if (iFileCount > 50)
                                        {
                                            bBreakFor = true;
                                            break;
                                        }
                                    }
                                }

                                // After the optional one-second pause, the pass restarts, and any
                                // records enqueued by this drain are written on the next pass.
                                if (bBreakFor == false)
                                {
                                    
                                        Thread.Sleep(1000);
                                }
                                //If no event queue and data dump mode not enabled then do not use CPU. Sleep process for some time
                                continue;
                            }
                        }


                        // The whole queue is moved into a local list under a lock on the queue
                        // object, so the lock is held only for the copy. The ref flag makes sure
                        // Monitor.Exit runs only if the lock was actually taken.
                        List<CEventDetail> lstEvetDetail = new List<CEventDetail>();
                        if (m_pEventDetail.Count > 0)
                        {
                            bool acquiredLock = false;
                            Queue lockedQueue = null;
                            try
                            {
                                Monitor.Enter(lockedQueue = m_pEventDetail, ref acquiredLock);
                                while (m_pEventDetail.Count > 0)
                                {
                                    lstEvetDetail.Add((CEventDetail)m_pEventDetail.Dequeue());
                                }
                            }
                            finally
                            {
                                if (acquiredLock)
                                {
                                    Monitor.Exit(lockedQueue);
                                }
                            }
                        }

                        // A batch of more than 100 events, for example 101, raises the parallel
                        // limit to 5. Nothing in this method lowers it again, so later batches
                        // keep that limit.
                        if (lstEvetDetail.Count() > 100)
                        {
                            m_WriterThreadCount = 5;
                        }

                        int iTempEventCount = 0;


                        // For Rules Reloads
                        if (CheckTimeIntervalInSec(15) || m_ObjCRulesData.pRule == null)
                        {
                            // Second rule check, made just before the batch is written. Unlike the
                            // first, a reload here starts the audit thread whether or not auditing
                            // is enabled.
                            try
                            {
                                var strFilePath = m_FileServerInfo.DllCurrentPath + "\\Sett.ndr";
                                if (File.Exists(strFilePath))
                                {
                                    bool bIsNotFileUse = m_ObjCCReadRules.bIsNotFileUsing(strFilePath);
                                    if (bIsNotFileUse)
                                    {
                                        bool bRuleChanged = m_ObjCCReadRules.CheckRuleFileUpdate(strFilePath);
                                        if (bRuleChanged)
                                        {
                                            //Read rules
                                            m_ObjCRulesData = m_ObjCCReadRules.ReadRules(strFilePath);
                                            m_ObjCommonTasks.GetCurrentNetAppShare(m_FileServerInfo, this, m_ObjErrorDetail);

                                            if (File.Exists(m_FileServerInfo.DllCurrentPath + "\\DumpData.txt") == true)
                                            {
                                                m_FileServerInfo.bDataDump = true;
                                            }
                                            else
                                            {
                                                m_FileServerInfo.bDataDump = false;
                                            }
                                            LinuxParser.CallAuditEnableThread();
                                        }
                                    }
                                }
                                else
                                {
                                    m_ObjCommonTasks.WriteNetAppLog(
                                        "Rule File sett.ndr file path not found from Write thread",
                                        m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp,
                                        m_FileServerInfo.str_ErrorFilePath);
                                }
                            }
                            catch
                            {
                                // ignored
                            }

                        }

                        // TrackChanges receives the whole batch and both ini paths before any
                        // per-event parsing starts.
                        TrackChanges(m_FileServerInfo, objCommonTasks, m_strFileDumpName, m_strFileDumpNameTemp, lstEvetDetail);

                        // Events are handled concurrently, up to m_WriterThreadCount at a time.
                        // The shared fields, rule data and bBreakFor are reached from several
                        // worker threads at once.
                        Parallel.ForEach(lstEvetDetail, new ParallelOptions { MaxDegreeOfParallelism = m_WriterThreadCount }, (ObjTempEventDetail1, loopState) =>
                        {

                            // The computer name selects the .ndr file in Logs, and an event with
                            // an empty name is skipped.
                            var strFileName = ObjTempEventDetail1.strComputer;

                            bool bEnableLog = false;
                            if (ObjTempEventDetail1 == null || strFileName == "")
                            {
                                return;
                            }

                            string strData = file_lock.ReadLine(strLogsPath, strFileName + ".ndr");
                            if (strData == null && strData != "")
                            {
                                bBreakFor = true;
                            }
                            else
                            {
                                string str_ErrorMessage = "";
                                int i_ErrorMessageCode = 0;
                                // A non-empty line has one leading colon stripped and is parsed by
                                // ParseCommand with the event's computer name and port 514, the
                                // standard syslog port. Rules are applied only when parsing
                                // returns a result.
                                if (strData != "")
                                {
                                    if (strData.StartsWith(":"))
                                    {
                                        strData = strData.Substring(1);
                                    }
                                    CSysLogData ObjCSysLogData = ObjLogReader.ParseCommand(strData, m_FileServerInfo,
                                        ref str_ErrorMessage, m_ObjErrorDetail, true,
                                        ObjTempEventDetail1.strComputer, 514);

                                    if (ObjCSysLogData != null)
                                    {
                                        m_ObjCommonTasks.ApplyNetAppRules(m_ObjCRulesData, ObjCSysLogData, m_FileServerInfo,
                                            this, "", "");
                                    }

                                }
                                else
                                {
                                    // An empty line marks the event as "Read Parse Failed." with
                                    // the EnableAuditingWrite action. The action switches to
                                    // EnableAudittingRead, and the failure is logged, when the
                                    // computer name is empty.
                                    ObjTempEventDetail1.str_Reason = "Read Parse Failed.";
                                    if (m_FileServerInfo.bSkipEventLog == false)
                                    {
                                        bEnableLog = true;
                                    }

                                    ObjTempEventDetail1.i_RuleActionTypeId = (int)NetAppRuleAction.EnableAuditingWrite;
                                    if (string.IsNullOrEmpty(ObjTempEventDetail1.strComputer))
                                    {
                                        ObjTempEventDetail1.i_RuleActionTypeId = (int)NetAppRuleAction.EnableAudittingRead;
                                        string str = "Exception in WriteNetAppData - Read Parse Failed.";
                                        m_ObjCommonTasks.WriteNetAppLog(str, m_FileServerInfo.FileServerIPOrName,
                                            OperatingSystem.NetApp, "");
                                    }
                                }

                                // With auditing enabled, the event is sent through
                                // SendDataToAmDataTable, carrying any reason or action set above.
                                // Errors are ignored so one event cannot stop the batch.
                                if (m_FileServerInfo.bEnableAuditing)
                                {
                                    try
                                    {
                                        if (string.IsNullOrEmpty(ObjTempEventDetail1.strComputer))
                                        {
                                            ObjTempEventDetail1.i_RuleActionTypeId =
                                                (int)NetAppRuleAction.EnableAudittingRead;
                                            string str = "Exception in WriteNetAppData - Read Parse Failed.";
                                            m_ObjCommonTasks.WriteNetAppLog(str, m_FileServerInfo.FileServerIPOrName,
                                                OperatingSystem.NetApp, "");
                                        }

                                        m_ObjCommonTasks.SendDataToAmDataTable(ObjTempEventDetail1, m_FileServerInfo);
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                }

                                // Each worker pauses 10 milliseconds after every event, which
                                // slows the pace of each parallel worker.
                                Thread.Sleep(10);
                            }
                        });


                        // Batches are spaced by 100 milliseconds unless bBreakFor was set during
                        // this pass.
                        if (bBreakFor == false)
                        {
                            Thread.Sleep(100);
                        }

                        // After every batch this object's Dispose runs, its finalizer is
                        // suppressed, and a full garbage collection is forced after pending
                        // finalizers finish.
                        Dispose();
                        GC.SuppressFinalize(this);
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                    catch (Exception ex3)
                    {

                        // The error is logged and the loop goes on straight away with no delay, so
                        // an error that keeps happening is logged on every pass.
                        m_ObjCommonTasks.WriteNetAppLog("Internal error in WriteNetAppData  " + ex3.Message, "",
                            OperatingSystem.NetApp, "");
                    }
                }
               

            }
            catch (Exception ex3)
            {
                // Reached only by errors outside the loop's own handler, mainly in the setup
                // steps. The 30 second wait delays the return to the caller.
                m_ObjCommonTasks.WriteNetAppLog("Exception in WriteNetAppData  " + ex3.Message, "",
                    OperatingSystem.NetApp, "");
                Thread.Sleep(30000);
                return;
            }

        }
    }
}
