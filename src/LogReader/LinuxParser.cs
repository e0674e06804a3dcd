/*
 * Runs log collection for one file server through three background workers (reader, writer and
 * sender) and, for NetApp servers, a fourth worker that enables auditing. The constructor picks
 * worker handlers by the server's operating system. StartAudit then either starts all three
 * workers at once (Linux) or first resolves the NetApp version, checks that the server answers,
 * and acts on Opration_Name to detect the log volume, validate settings or start staggered
 * workers. The outcome of each start attempt is written to Result.log through WriteErrorLog, while
 * m_ObjErrorDetail carries success flags and messages from one helper call to the next. Shutdown
 * is driven from outside: StopThread stamps the stop time, StopInstance requests cancellation, and
 * IsDllWorkFinished is polled until it reports that the workers are done.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Diagnostics;
using System.Linq;

using System.Threading;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {
        /// <summary>
        /// Public lock object for log writing; Dispose sets it to null, so it can serve as a lock
        /// target only before disposal.
        /// </summary>
        public object thisLockForWriteLog = new object();

        #region Variable

        private CReadRules m_ObjCCReadRules = new CReadRules();
        private CRulesData m_ObjCRulesData = new CRulesData();
        private CCommSett m_ObjCommSett = new CCommSett();

        public int m_ReaderThreadCount = 5;

        private CLogReader ObjLogReader = new CLogReader();
        /// <summary>
        /// Built by StartAudit from DllCurrentPath and the server name; WriteErrorLog places
        /// Result.log here, so while this is still empty the log path is just "\Result.log".
        /// </summary>
        public string m_NetAppFilerFolderPath = "";

        private CommonTasks m_ObjCommonTasks = new CommonTasks();

        DateTime dLastWriteTime = new DateTime();

        /// <summary>
        /// Stamped by StopThread on its first call only; IsDllWorkFinished passes it to
        /// CheckTimeIntervalInMin to decide when to force cleanup after a stop request.
        /// </summary>
        DateTime dStopWriteTime = new DateTime();

        DateTime m_dLastWriteTime = new DateTime();

        /// <summary>
        /// Returned unchanged by GetConnectionStatus; nothing in this file sets it, so it reads
        /// false unless set elsewhere in the class.
        /// </summary>
        bool m_bIsLogonConnectionFail = false;
        private string m_strCurrentlyMovingFilePath = "";
        private object thisLockForEventFile = new object();
        private object lockDataFlow = new object();

        private ErrorDetail m_ObjErrorDetail = new ErrorDetail();
        /// <summary>
        /// Event queue created in StartAudit as a Queue.Synchronized wrapper, so individual Enqueue
        /// and Dequeue calls from different worker threads are serialized by the wrapper's lock.
        /// </summary>
        private Queue m_pEventDetail;

        private SqlConnection m_SecuritySqlConnection;
        /// <summary>
        /// A fresh GUID string is generated per parser instance, so two instances for the same
        /// server still get distinct identifiers.
        /// </summary>
        public string m_InstanceUID = Guid.NewGuid().ToString();
        private CEventDetail m_evntLastAddedEvent = new CEventDetail();
        /// <summary>
        /// Numeric NetApp version produced by NetAppVersionList; a value of 0 is treated as a
        /// failed version lookup in bIsValidationSuccess and in the DetectPath branch of
        /// StartAudit.
        /// </summary>
        public int m_INetAppVersion = 0;

        #endregion


        #region Thread Variable
        /// <summary>
        /// Guards dStopWriteTime so only the first StopThread call records the stop time; later
        /// calls leave the original stamp in place.
        /// </summary>
        private bool m_bStopFunCall = false;

        /// <summary>
        /// IsDllWorkFinished treats these three flags all being false as the workers having
        /// finished, and then runs its normal cleanup branch.
        /// </summary>
        private bool m_bReaderThreadRunning = false;
        private bool m_bWriterThreadRunning = false;
        private bool m_bSenderThreadRunning = false;
        public bool bIsStopReading = false;
        private FileServerInfo m_FileServerInfo { get; set; }

        private BackgroundWorker m_ReaderWorkerProcess { get; set; }
        private BackgroundWorker m_WriterWorkerProcess { get; set; }
        private BackgroundWorker m_SenderWorkerProcess { get; set; }

        /// <summary>
        /// Static, so every instance shares one audit worker and each constructor call replaces it;
        /// CallAuditEnableThread therefore starts the worker built by the most recently constructed
        /// parser, whose DoWork handler exists only if that parser targets NetApp.
        /// </summary>
        private static BackgroundWorker m_EnableAuditWorkerProcess { get; set; }
        public bool m_binitialize = false;
        #endregion Thread Variable

        #region Destructor
        /// <summary>
        /// The finalizer calls Dispose(false), which marks the object disposed without disposing
        /// the inner component.
        /// </summary>
        ~LinuxParser()
        {
            Dispose(false);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the server info and error detail, sets bDataDump from the presence of
        /// DumpData.txt, builds workers that report progress and accept cancellation, and wires
        /// handlers by operating system; any exception is swallowed, leaving the object only partly
        /// set up.
        /// </summary>
        public LinuxParser(FileServerInfo objFileServerInfo, ErrorDetail ObjErrorDetail)
        {
            try
            {
                objFileServerInfo.bAllThreadRunning = true;

                if (objFileServerInfo != null)
                {
                    m_FileServerInfo = objFileServerInfo;
                }


                m_ObjErrorDetail = ObjErrorDetail;
                // Data dumping is switched purely by whether DumpData.txt exists in the DLL
                // folder; the file's contents are not read.
                if (File.Exists(objFileServerInfo.DllCurrentPath + "\\DumpData.txt"))
                {
                    objFileServerInfo.bDataDump = true;
                }
                else
                {
                    objFileServerInfo.bDataDump = false;
                }
               

                m_ReaderWorkerProcess = new BackgroundWorker();
                m_ReaderWorkerProcess.WorkerReportsProgress = true;
                m_ReaderWorkerProcess.WorkerSupportsCancellation = true;

                m_WriterWorkerProcess = new BackgroundWorker();
                m_WriterWorkerProcess.WorkerReportsProgress = true;
                m_WriterWorkerProcess.WorkerSupportsCancellation = true;

                m_SenderWorkerProcess = new BackgroundWorker();
                m_SenderWorkerProcess.WorkerReportsProgress = true;
                m_SenderWorkerProcess.WorkerSupportsCancellation = true;


                m_EnableAuditWorkerProcess = new BackgroundWorker();
                m_EnableAuditWorkerProcess.WorkerReportsProgress = true;
                m_EnableAuditWorkerProcess.WorkerSupportsCancellation = true;

                // Linux servers get reader, writer and sender handlers; NetApp servers get those
                // plus the audit-enable handlers; for any other operating system no DoWork
                // handlers are attached, so starting those workers completes without doing any
                // work.
                if (m_FileServerInfo.ServerOperatingSystem != OperatingSystem.Linux)
                {
                    if (m_FileServerInfo.ServerOperatingSystem == OperatingSystem.NetApp)
                    {


                        m_ReaderWorkerProcess.DoWork += new DoWorkEventHandler(M_ReaderWorkerProcessForNetApp_DoWork);
                        m_WriterWorkerProcess.DoWork += new DoWorkEventHandler(M_WriterWorkerProcessForNetApp_DoWork);
                        m_SenderWorkerProcess.DoWork += new DoWorkEventHandler(M_SenderWorkerProcessForNetApp_DoWork);

                        m_EnableAuditWorkerProcess.DoWork += new DoWorkEventHandler(M_EnableWorkerProcessForNetApp_DoWork);

                        m_ReaderWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_ReaderRunWorkerCompletedForNetApp);
                        m_WriterWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_WriterRunWorkerCompletedForNetApp);
                        m_SenderWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_SenderRunWorkerCompletedForNetApp);
                        m_EnableAuditWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_EnableAuditRunWorkerCompletedForNetApp);
                    }

                }
                else
                {
                    m_ReaderWorkerProcess.DoWork += new DoWorkEventHandler(M_ReaderWorkerProcessForLinux_DoWork);
                    m_WriterWorkerProcess.DoWork += new DoWorkEventHandler(M_WriterWorkerProcessForLinux_DoWork);
                    m_SenderWorkerProcess.DoWork += new DoWorkEventHandler(M_SenderWorkerProcessForLinux_DoWork);

                    m_ReaderWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_ReaderRunWorkerCompletedForLinux);
                    m_WriterWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_WriterRunWorkerCompletedForLinux);
                    m_SenderWorkerProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(M_SenderRunWorkerCompletedForLinux);
                }

            }
            catch
            { }


        }
        #endregion

        #region Private Function

        /// <summary>
        /// Starts the shared audit worker only while it is idle, because RunWorkerAsync on a busy
        /// BackgroundWorker throws InvalidOperationException; that exception, and a
        /// NullReferenceException after Dispose has cleared the static field, are both swallowed
        /// here.
        /// </summary>
        public static void CallAuditEnableThread()
        {
            try
            {


                if (m_EnableAuditWorkerProcess.IsBusy == false)
                {
                    m_EnableAuditWorkerProcess.RunWorkerAsync();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reads the NetApp version and maps it to a number. A result of 0 means the lookup failed:
        /// in ManualSett mode the method then falls back to checking the log share directly, and
        /// otherwise it picks an error message depending on whether the API call itself failed. For
        /// a nonzero version, each config mode runs its own setup call followed by the share check.
        /// The outcome is both returned and left in m_ObjErrorDetail.
        /// </summary>
        public bool bIsValidationSuccess(FileServerInfo objFileServerInfo)
        {
            try
            {
                NetAppApi NacNetAppApi = new NetAppApi();

                string sNetAppFulVersion = NacNetAppApi.GetNetAppVserion(objFileServerInfo.FileServerIPOrName, objFileServerInfo.vsadmin, objFileServerInfo.vsAdminPass, m_ObjErrorDetail);

                objFileServerInfo.iNetAppVersion = NacNetAppApi.NetAppVersionList(sNetAppFulVersion);
                m_INetAppVersion = objFileServerInfo.iNetAppVersion;
                if (objFileServerInfo.iNetAppVersion == 0)
                {
                    m_ObjErrorDetail.bIsSuccess = false;
                    // The exact text "Failed invoking API" separates an unreachable or invalid
                    // server from a credentials problem, and each case gets a different
                    // user-facing message below.
                    if (m_ObjErrorDetail.strErrorMessage == "Failed invoking API")
                    {
                        // In ManualSett mode a failed version lookup is not fatal: if the log
                        // share can be reached, the method clears the error and returns true.
                        if (objFileServerInfo.NetAppConfigMode.Equals(Enum_Config_Mode.ManualSett))
                        {
                            if (LogFolderExist(objFileServerInfo) == false)
                            {
                                m_ObjErrorDetail.bIsSuccess = false;
                                // A message that begins with "Error code : " was set by
                                // LogFolderExist after its retry failed, and it is kept so the
                                // numeric code stays visible; any other message is replaced with
                                // the generic text.
                                if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                                {
                                    m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                                }

                                return false;
                            }
                            else
                            {
                                m_ObjErrorDetail.bIsSuccess = true;
                                m_ObjErrorDetail.strErrorMessage = "";

                                return true;
                            }


                        }
                        m_ObjErrorDetail.strErrorMessage = "Please provide valid NetApp file server";
                    }
                    else
                    {
                        if (objFileServerInfo.NetAppConfigMode.Equals(Enum_Config_Mode.ManualSett))
                        {
                            if (LogFolderExist(objFileServerInfo) == false)
                            {
                                m_ObjErrorDetail.bIsSuccess = false;
                                if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                                {
                                    m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                                }

                                return false;
                            }
                            else
                            {
                                m_ObjErrorDetail.bIsSuccess = true;
                                m_ObjErrorDetail.strErrorMessage = "";

                                return true;
                            }
                        }
                        m_ObjErrorDetail.strErrorMessage = "Please verify the credentials. The user should have vsadmin role with an unlocked account";
                    }

                    return false;
                }

                // If the version is nonzero but bIsSuccess is already false, or the config mode
                // matches none of the three branches, no branch runs and the method returns true;
                // the ValidateAndEnableAudit caller checks bIsSuccess rather than the return
                // value.
                if (m_ObjErrorDetail.bIsSuccess)
                {
                    if (objFileServerInfo.NetAppConfigMode.Equals(Enum_Config_Mode.ManualSett))
                    {
                        // ManualSett receives the bare volume name and reports its result only
                        // through m_ObjErrorDetail, which is checked immediately afterwards.
                        NacNetAppApi.ManualSett(objFileServerInfo.FileServerIPOrName, objFileServerInfo.vsadmin, objFileServerInfo.vsAdminPass, objFileServerInfo.LogVolumeName, objFileServerInfo.iNetAppVersion, m_ObjErrorDetail);


                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {
                            return false;
                        }

                        if (LogFolderExist(objFileServerInfo) == false)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                            {
                                m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                            }

                            return false;
                        }

                         
 
                    }
                    else if (objFileServerInfo.NetAppConfigMode.Equals(Enum_Config_Mode.Automatic))
                    {
                        // Unlike ManualSett, AutomaticSett is given the volume name with a leading
                        // "/" plus the aggregate name; for example, volume "logs" is passed as
                        // "/logs".
                        NacNetAppApi.AutomaticSett(objFileServerInfo.FileServerIPOrName, objFileServerInfo.vsadmin, objFileServerInfo.vsAdminPass, @"/"+ objFileServerInfo.LogVolumeName, objFileServerInfo.AggregateName, objFileServerInfo.iNetAppVersion, m_ObjErrorDetail);

                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {
                            return false;
                        }

                        if (LogFolderExist(objFileServerInfo) == false)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                            {
                                m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                            }

                            return false;
                        }


                        // Auditing is enabled only on the Automatic path, and only after the share
                        // check passes; this call uses the instance's m_FileServerInfo rather than
                        // the objFileServerInfo parameter.
                        m_ObjCommonTasks.EnableSecurityTabAuditng(true, m_ObjCRulesData, m_FileServerInfo, ObjLogReader);

                    }
                    else if (objFileServerInfo.NetAppConfigMode.Equals(Enum_Config_Mode.AutoDetect))
                    {
                        // The detected name overwrites LogVolumeName, so the following share check
                        // and every later user of the server info work with the detected volume.
                        objFileServerInfo.LogVolumeName = NacNetAppApi.AutoDetected(objFileServerInfo.FileServerIPOrName, objFileServerInfo.vsadmin, objFileServerInfo.vsAdminPass, objFileServerInfo.iNetAppVersion, m_ObjErrorDetail);


                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {
                            return false;
                        }

                        if (LogFolderExist(objFileServerInfo) == false)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                            {
                                m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                            }

                            return false;
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjErrorDetail.bIsSuccess = false;
                m_ObjErrorDetail.strErrorMessage = ex.Message;
                return false;
             }

            return true;
        }
        /// <summary>
        /// Checks the log share in two attempts. First it tries "c$\&lt;volume&gt;"; on success, or
        /// on error code 64, it rewrites LogVolumeName with that prefix and reports true. Otherwise
        /// it retries with the bare volume name and returns that result. Because the prefix is
        /// added to the stored value each time this path is taken, repeated calls on the same
        /// object keep lengthening it.
        /// </summary>
        private bool LogFolderExist(FileServerInfo objFileServerInfo)
        {
            Boolean bIsExist = false;
            try
            {
                // The helper is built from the instance's DLL path, while the server name, share
                // and domain credentials come from the parameter.
                CommonTasks objCommonTasks = new CommonTasks(m_FileServerInfo.DllCurrentPath);
                string strServerIPOrName = "";
                int iLastError = 0;
                string strConnectedPath = "";
                if (objCommonTasks.CheckOrCreateConnection(objFileServerInfo.FileServerIPOrName, "c$\\" + objFileServerInfo.LogVolumeName, objFileServerInfo.DomainName, ref strServerIPOrName, objFileServerInfo.DomainUserName, objFileServerInfo.DomainPassword, ref iLastError, ref strConnectedPath) == false)
                {
                    int iFirstAttemptError = iLastError;
                    // The first error code is stored as the message even if the retry succeeds;
                    // for example, a first attempt failing with 53 and a retry that succeeds
                    // returns true but leaves strErrorMessage set to "53".
                    m_ObjErrorDetail.strErrorMessage = iLastError.ToString();
                    if (iLastError == 64)
                    {
                        objFileServerInfo.LogVolumeName = "c$\\" + objFileServerInfo.LogVolumeName;
                        bIsExist = true;
                    }
                    else
                    {
                        bIsExist = objCommonTasks.CheckOrCreateConnection(objFileServerInfo.FileServerIPOrName, objFileServerInfo.LogVolumeName, objFileServerInfo.DomainName, ref strServerIPOrName, objFileServerInfo.DomainUserName, objFileServerInfo.DomainPassword, ref iLastError, ref strConnectedPath);
                        // Failure is judged by iLastError after the retry, and the message reports
                        // the first attempt's code, giving the "Error code : " prefix that callers
                        // preserve.
                        if (iLastError != 0)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            m_ObjErrorDetail.strErrorMessage = "Error code : " + iFirstAttemptError.ToString() + "  NetApp file server or Volume is not accessible";
                        }
 
                    }
                }
                else
                {
                    objFileServerInfo.LogVolumeName = "c$\\" + objFileServerInfo.LogVolumeName;
                    bIsExist = true;
                }
            }
            catch (Exception ex)
            {
                m_ObjErrorDetail.bIsSuccess = false;
                m_ObjErrorDetail.strErrorMessage = ex.Message;
            }
            return bIsExist;
        }
        #endregion Private Function

        #region Dispose

        /// <summary>
        /// Clears references to the helper objects, the workers and the server info, disposes the
        /// inner component, suppresses finalization and forces a collection; every exception is
        /// swallowed. Clearing the static audit worker also affects every other instance that
        /// shares it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                m_ObjCCReadRules = null;
                m_ObjCRulesData = null;
                m_ObjCommSett = null;
                ObjLogReader = null;
                m_ObjCommonTasks = null;
                m_strCurrentlyMovingFilePath = string.Empty;
                thisLockForEventFile = null;
                m_ObjErrorDetail = null;
                m_SecuritySqlConnection = null;
                thisLockForWriteLog = null;
                m_ReaderWorkerProcess = null;
                m_WriterWorkerProcess = null;
                m_SenderWorkerProcess = null;
                m_EnableAuditWorkerProcess = null;
                m_FileServerInfo = null;
                m_ObjErrorDetail = null;

                Dispose(true);
                GC.SuppressFinalize(this);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
            }

        }
        private bool disposed = false;
        /// <summary>
        /// Standard dispose pattern: the disposed flag turns repeat calls into no-ops, and the
        /// inner component is disposed only when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    component.Dispose();
                }
                disposed = true;
            }
        }

        private Component component = new Component();
        #endregion Dispose

        #region  Start Audit Thread

        DateTime mLastUpdState = DateTime.MinValue;

        /// <summary>
        /// m_bSendStart gates the start message sent from StartAudit and is cleared after sending;
        /// m_bSendStop makes IsDllWorkFinished send the stop message at most once per instance.
        /// </summary>
        bool m_bSendStart = false;
        bool m_bSendStop = false;
        #region Threads Operations

        /// <summary>
        /// Entry point for every operation on this server. It derives the result folder, resets the
        /// user list, then either starts the Linux workers at once or runs the NetApp sequence of
        /// version lookup, reachability check and the action named by Opration_Name. Each early
        /// exit records its reason through WriteErrorLog.
        /// </summary>
        public void StartAudit()
        {
            try
            {
                if (m_FileServerInfo != null)
                {
                    if (!string.IsNullOrEmpty(m_FileServerInfo.DllCurrentPath))
                    {
                        // Appends the server name to the DLL path unless the path already ends
                        // with it; for example, "D:\Logs\" with server "fs01" gives
                        // "D:\Logs\fs01", "D:\Logs" gives the same result, and "D:\Logs\fs01" is
                        // used unchanged.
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
                    m_FileServerInfo.bAllThreadRunning = true;
                    // The IExUser list is replaced with an empty one on every start, for both
                    // Linux and NetApp.
                    IExUser = new List<string>();

                    // On Linux every NetApp step is skipped: a new synchronized queue replaces any
                    // earlier one, all three workers start without delay, and success is written
                    // immediately.
                    if (m_FileServerInfo.ServerOperatingSystem == OperatingSystem.Linux)
                    {
                        m_pEventDetail = Queue.Synchronized(new Queue());
                        m_FileServerInfo.ThreadRunning = true;
                        m_ReaderWorkerProcess.RunWorkerAsync();
                        m_WriterWorkerProcess.RunWorkerAsync();
                        m_SenderWorkerProcess.RunWorkerAsync();
                        WriteStatus("Start -> Linux Reader, Writer and Sender Worker Process .");
                        WriteErrorLog(true, "");
                        return;
                    }

                    NetAppApi NacNetAppApi = new NetAppApi();
                    string sNetAppFulVersion = "";
 
                    // With management access the version is read from the server and stored;
                    // without it, the stored NetAppFullVersion is used, and a null value stops the
                    // start because no version is available.
                    if (m_FileServerInfo.bIsManagementAccess == true)
                    {
                        sNetAppFulVersion = NacNetAppApi.GetNetAppVserion(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.vsadmin, m_FileServerInfo.vsAdminPass, m_ObjErrorDetail);
                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            return; 
                        }
                        
                        m_FileServerInfo.NetAppFullVersion = sNetAppFulVersion;
                    }
                    else
                    {
                        if (m_FileServerInfo.NetAppFullVersion == null)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            m_ObjErrorDetail.strErrorMessage = ("Please unselect management option");
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            return;    
                        }
                        sNetAppFulVersion = m_FileServerInfo.NetAppFullVersion;
                    }
 

                    // Auditing is flagged as enabled only when management access is on; the
                    // derived version number is also copied to m_INetAppVersion and written out
                    // via WriteNetAppVersion.
                    m_FileServerInfo.iNetAppVersion = NacNetAppApi.NetAppVersionList(sNetAppFulVersion);
                    if (m_FileServerInfo.bIsManagementAccess)
                    {
                        m_FileServerInfo.bEnableAuditing = true;
                    }
                    m_INetAppVersion = m_FileServerInfo.iNetAppVersion;
                    m_ObjCommonTasks.WriteNetAppVersion(m_FileServerInfo.NetAppFullVersion, m_FileServerInfo.AddedFileServerName);

                    CLogReader ObjLogReader = new CLogReader();

                    // A local CLogReader is used for the reachability check, and an unreachable
                    // server ends the start before any operation runs.
                    var FileServerPingStatus = ObjLogReader.CheckNetAvailability(m_FileServerInfo.FileServerIPOrName);
                    if (FileServerPingStatus == false)
                    {
                        m_ObjErrorDetail.bIsSuccess = false;
                        m_ObjErrorDetail.strErrorMessage = ("Unable to access the provided NetApp file server");
                        WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                        return;
                    }


                    // Only "DetectPath", "ValidateAndEnableAudit" and "StartAudit" do any work;
                    // any other value falls through to the final status line. The first two
                    // branches write nothing to Result.log on success, only on failure.
                    if (m_FileServerInfo.Opration_Name == "DetectPath")
                    {
                        if (m_FileServerInfo.iNetAppVersion == 0)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            if (m_ObjErrorDetail.strErrorMessage == "Failed invoking API")
                            {
                                m_ObjErrorDetail.strErrorMessage = " Please provide valid NetApp Filer";
                            }
                            else
                            {
                                m_ObjErrorDetail.strErrorMessage = "Please verify the credentials. The user should have vsadmin role with an unlocked account";

                            }

                            // Every exit from the DetectPath and ValidateAndEnableAudit branches
                            // calls CloseConnection, on success as well as on failure.
                            m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);

                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            return;
                        }

                        // The detected volume overwrites LogVolumeName before the share check,
                        // just as in bIsValidationSuccess's AutoDetect mode.
                        m_FileServerInfo.LogVolumeName = NacNetAppApi.AutoDetected(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.vsadmin, m_FileServerInfo.vsAdminPass, m_FileServerInfo.iNetAppVersion, m_ObjErrorDetail);

                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {
                            m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            return;
                        }
                        if (LogFolderExist(m_FileServerInfo) == false)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);

                            return;
                        }
                        m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                    }
                    else if (m_FileServerInfo.Opration_Name == "ValidateAndEnableAudit")
                    {
                        // The return value is ignored here; the branch decides by bIsSuccess,
                        // which bIsValidationSuccess sets on most of its paths.
                        bIsValidationSuccess(m_FileServerInfo);
                        if (m_ObjErrorDetail.bIsSuccess == false)
                        {

                            m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            return;
                        }
                        m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                    }
                    else if (m_FileServerInfo.Opration_Name == "StartAudit")
                    {
                        WriteStatus("StartAudit");
                        // The share must be reachable before any worker starts; on failure the
                        // connection is closed and auditing does not begin.
                        if (LogFolderExist(m_FileServerInfo) == false)
                        {
                            m_ObjErrorDetail.bIsSuccess = false;
                            if (!m_ObjErrorDetail.strErrorMessage.StartsWith("Error code : "))
                            {
                                m_ObjErrorDetail.strErrorMessage = "NetApp file server or Volume is not accessible";
                            }

                            m_ObjCommonTasks.CloseConnection(m_FileServerInfo.FileServerIPOrName, m_FileServerInfo);
                            WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                            WriteStatus("NetApp file server or Volume is not accessible. So Stop Auditing.");


                            return;
                        }


                        // A failure to open the SQL connection is swallowed, so the workers still
                        // start without it.
                        try
                        {
                            MakeSQLConnection();
                        }
                        catch
                        {
                        }

                        m_FileServerInfo.str_ErrorFilePath = m_FileServerInfo.str_ErrorFilePath;
                        // Error output for this server is pointed at ErrorLogs.txt in the DLL
                        // folder before the workers start.
                        m_FileServerInfo.str_ErrorFilePath = m_FileServerInfo.DllCurrentPath + "\\ErrorLogs.txt";
                        // On this path the queue is created only if it is missing, so events
                        // already queued in this instance are kept; the Linux path always replaces
                        // the queue.
                        if (m_pEventDetail == null)
                        {
                            m_pEventDetail = Queue.Synchronized(new Queue());
                        }
                        CSocketCommunication sockCommObj = new CSocketCommunication();
 
                            // The workers start in order with pauses of 5 s, 5 s and 45 s, so this
                            // call blocks its caller for about 55 seconds before writing success;
                            // each start is skipped if ThreadRunning is cleared during the pauses.
                            m_FileServerInfo.ThreadRunning = true;
                            if (m_FileServerInfo.ThreadRunning)
                            {
                                m_ReaderWorkerProcess.RunWorkerAsync();
                                WriteStatus("Start -> Reader Worker Process .");

                                Thread.Sleep(5 * 1000);
                            }
                            // The start notice goes to the server only when m_bSendStart is set,
                            // and the flag is cleared afterwards so the notice is sent once.
                            if(m_bSendStart)
                            {
                                sockCommObj.SendMsgToServer(m_FileServerInfo, true);
                                m_bSendStart = false;
                            }

                            if (m_FileServerInfo.ThreadRunning)
                            {
                                m_WriterWorkerProcess.RunWorkerAsync();
                                WriteStatus("Start -> Writer Worker Process .");
                                Thread.Sleep(5 * 1000);
                            }
                            if (m_FileServerInfo.ThreadRunning)
                            {
                                m_SenderWorkerProcess.RunWorkerAsync();
                                WriteStatus("Start -> Sender Worker Process .");
                                Thread.Sleep(45 * 1000);
                            }

                            WriteErrorLog(true, "");


                        // The exit entry is logged with the Linux operating-system tag even though
                        // this branch handles NetApp.
                        m_ObjCommonTasks.WriteNetAppLog("Exit StartAudit ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    }
                }
                else
                {
                    m_ObjErrorDetail.bIsSuccess = false;
                    m_ObjErrorDetail.strErrorMessage = ("FileServerInfo object is not initialize. ");
                    WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
                    m_ObjCommonTasks.WriteNetAppLog("FileServerInfo object is not initialize. ", "", OperatingSystem.Linux, "");
                }
                WriteStatus("Exit from StartAudit .");
            }
            catch (Exception ex)
            {
                m_ObjErrorDetail.bIsSuccess = false;
                m_ObjErrorDetail.strErrorMessage = ex.Message;
                WriteErrorLog(false, m_ObjErrorDetail.strErrorMessage);
            }
        }
        /// <summary>
        /// Records the first stop request's time for the 4-minute window in IsDllWorkFinished, then
        /// hands the flag to FileServerInfo.StopThread and returns that call's result.
        /// </summary>
        public bool StopThread(bool bThreadRunning)
        {
            if (m_bStopFunCall == false)
            {
                dStopWriteTime = DateTime.Now;
                m_bStopFunCall = true;
            }
            return m_FileServerInfo.StopThread(bThreadRunning);
        }
       public bool bServRestartStatus()
        {
            return m_FileServerInfo.bServiceRunning;
        }
        public void bServRestart(bool bSerRunn)
        {
            m_FileServerInfo.bServiceRunning = bSerRunn;
        }
        /// <summary>
        /// Meant to be polled after a stop request; each call logs the flags and sleeps 10 seconds.
        /// It sends the stop message once if the DLL folder or its Sett.ndr file is missing, then
        /// takes one of three cleanup paths: the parser was told to stop, all workers have ended,
        /// or the stop window has passed. It returns true once bAllThreadRunning is false.
        /// </summary>
        public bool IsDllWorkFinished()
        {
            try
            {
                WriteStatus("Call IsDllWorkFinished");

                WriteStatus("bAllThreadRunning -> " + m_FileServerInfo.bAllThreadRunning.ToString());
                WriteStatus("m_bReaderThreadRunning -> " + m_bReaderThreadRunning.ToString());
                WriteStatus("m_bWriterThreadRunning -> " + m_bWriterThreadRunning.ToString());
                WriteStatus("m_bSenderThreadRunning -> " + m_bSenderThreadRunning.ToString());

                Thread.Sleep(10 * 1000);

                if (!Directory.Exists(m_FileServerInfo.DllCurrentPath))
                {
                    if (m_bSendStop==false)
                    {
                        CSocketCommunication sockCommObj = new CSocketCommunication();
                        sockCommObj.SendMsgToServer(m_FileServerInfo, false);
                        m_bSendStop = true;

                    }
                }
                else if (Directory.Exists(m_FileServerInfo.DllCurrentPath) && !File.Exists(m_FileServerInfo.DllCurrentPath + "\\Sett.ndr"))
                {
                    if (m_bSendStop == false)
                    {

                        CSocketCommunication sockCommObj = new CSocketCommunication();
                        sockCommObj.SendMsgToServer(m_FileServerInfo, false);
                        m_bSendStop = true;
                    }
                }

                if (m_FileServerInfo.bAllThreadRunning == false)
                {
                    WriteStatus(" IsDllWorkFinished -> 1 ");

                    // The marker file sits next to the DLL folder, for example "D:\Logs\fs01"
                    // gives "D:\Logs\fs01.lin"; the stop message is sent only if that file changed
                    // within the last 60 seconds, so a write 30 seconds ago passes (30 < 60) and
                    // one 90 seconds ago does not.
                    string str_GetLogFileWriterPath = m_FileServerInfo.DllCurrentPath + ".lin";
                    if (File.Exists(str_GetLogFileWriterPath))
                    {
                        FileInfo LogFileWriterPath = new FileInfo(str_GetLogFileWriterPath);

                        TimeSpan ts = (DateTime.Now - LogFileWriterPath.LastWriteTime);
                        double timeDiff = ts.TotalSeconds;

                        if (timeDiff < 60)
                        {
                            if (m_bSendStop == false)
                            {

                                CSocketCommunication sockCommObj = new CSocketCommunication();
                                sockCommObj.SendMsgToServer(m_FileServerInfo, false);
                                m_bSendStop = true;
                            }
                        }

                    }
                    // The workers are disposed on every poll that reaches this branch;
                    // BackgroundWorker.Dispose does not stop a running DoWork.
                    m_ReaderWorkerProcess.Dispose();
                    m_WriterWorkerProcess.Dispose();
                    m_SenderWorkerProcess.Dispose();
                    m_EnableAuditWorkerProcess.Dispose();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                else if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                {
                    // All three workers have ended on their own, so the instance also marks itself
                    // stopped and disposes its inner component.
                    WriteStatus(" IsDllWorkFinished -> 2 ");

                    string str_GetLogFileWriterPath = m_FileServerInfo.DllCurrentPath + ".lin";
                    if (File.Exists(str_GetLogFileWriterPath))
                    {
                        FileInfo LogFileWriterPath = new FileInfo(str_GetLogFileWriterPath);

                        TimeSpan ts = (DateTime.Now - LogFileWriterPath.LastWriteTime);
                        double timeDiff = ts.TotalSeconds;

                        if (timeDiff < 60)
                        {
                            if (m_bSendStop == false)
                            {

                                CSocketCommunication sockCommObj = new CSocketCommunication();
                                sockCommObj.SendMsgToServer(m_FileServerInfo, false);
                                m_bSendStop = true;
                            }
                        }

                    }
                    m_ReaderWorkerProcess.Dispose();
                    m_WriterWorkerProcess.Dispose();
                    m_SenderWorkerProcess.Dispose();
                    m_EnableAuditWorkerProcess.Dispose();

                    m_FileServerInfo.bAllThreadRunning = false;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    // Unlike the public Dispose, this leaves every field set, so later polls and
                    // accessors on this instance still reach the server info.
                    Dispose(true);
                    GC.SuppressFinalize(this);

                  

                     
                 }
                else 
                {
                    // Workers are still running; once CheckTimeIntervalInMin reports that 4
                    // minutes have passed since dStopWriteTime, cleanup is forced. The stamp is
                    // passed by ref, so the helper may change it.
                    if (CheckTimeIntervalInMin(4, ref dStopWriteTime))
                    {
                        WriteStatus(" IsDllWorkFinished -> 3 ");
                        string str_GetLogFileWriterPath = m_FileServerInfo.DllCurrentPath + ".lin";
                        if (File.Exists(str_GetLogFileWriterPath))
                        {
                            FileInfo LogFileWriterPath = new FileInfo(str_GetLogFileWriterPath);

                            TimeSpan ts = (DateTime.Now - LogFileWriterPath.LastWriteTime);
                            double timeDiff = ts.TotalSeconds;

                            if (timeDiff < 60)
                            {
                                if (m_bSendStop == false)
                                {

                                    CSocketCommunication sockCommObj = new CSocketCommunication();
                                    sockCommObj.SendMsgToServer(m_FileServerInfo, false);
                                    m_bSendStop = true;
                                }
                            }

                        }

                        m_ReaderWorkerProcess.Dispose();
                        m_WriterWorkerProcess.Dispose();
                        m_SenderWorkerProcess.Dispose();
                        m_EnableAuditWorkerProcess.Dispose();

                        m_FileServerInfo.bAllThreadRunning = false;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }


            }
            catch (Exception ex)
            {
            }
            // The result depends only on bAllThreadRunning, so a call that took no cleanup branch,
            // or one that failed, reports whatever the flag already held.
            return !m_FileServerInfo.bAllThreadRunning;
        }
        /// <summary>
        /// Only a true argument does anything: it clears bAllThreadRunning first, so the next
        /// IsDllWorkFinished takes its first branch, then calls CancelAsync on each worker, which
        /// only sets CancellationPending and returns without waiting.
        /// </summary>
        public void StopInstance(bool bStop)
        {
            try
            {
                WriteStatus("Call StopInstance");
                WriteStatus("bStop -> " + bStop.ToString());
                if (bStop)
                {
                    m_FileServerInfo.bAllThreadRunning = false;
                    m_WriterWorkerProcess.CancelAsync();
                    m_ReaderWorkerProcess.CancelAsync();
                    m_SenderWorkerProcess.CancelAsync();
                    m_EnableAuditWorkerProcess.CancelAsync();


                }
            }
            catch
            {
            }

        }

        public bool GetConnectionStatus()
        {
            return m_bIsLogonConnectionFail;
        }
        /// <summary>
        /// Stores the flag and returns the value just stored.
        /// </summary>
        public bool Initialize(bool bInitializeStatus)
        {
            return m_binitialize = bInitializeStatus;
        }
    
     
        #endregion Threads Operations
        #endregion Start Audit Thread
        public string AddedServerName
        {
            get
            {
                return m_FileServerInfo.AddedFileServerName;
            }
        }

        /// <summary>
        /// Deletes any existing Result.log before appending, so the file holds only the latest
        /// outcome; for example, a failed reachability check leaves "Failed : Unable to access the
        /// provided NetApp file server". Any IO error is swallowed.
        /// </summary>
        public void WriteErrorLog(bool bIsSuccess, string Content)
        {
            try
            {
                string strErrorFilePath = m_NetAppFilerFolderPath + "\\Result.log";
                if (File.Exists(strErrorFilePath))
                {
                    File.Delete(strErrorFilePath);
                }


                if (bIsSuccess)
                {
                    File.AppendAllText(strErrorFilePath, "Success : " + Content);

                }
                else
                {

                    File.AppendAllText(strErrorFilePath, "Failed : " + Content);

                }
                
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces the domain name, user and password on the shared server info, so later share
        /// checks such as LogFolderExist connect with the new values; entry and exit are logged
        /// through WriteNetAppLog.
        /// </summary>
        public void SendUpdatedCredenctial(string str_FileServerDomainName, string str_ServerUserName, string str_ServerPassword)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enetr SendUpdatedCredenctial ", m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.ServerOperatingSystem, m_FileServerInfo.str_ErrorFilePath);
            try
            {
                m_FileServerInfo.DomainUserName = str_ServerUserName;
                    m_FileServerInfo.DomainPassword = str_ServerPassword;
                    m_FileServerInfo.DomainName = str_FileServerDomainName;

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("SendUpdatedCredenctial  Error : " + ex.Message, m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.ServerOperatingSystem, m_FileServerInfo.str_ErrorFilePath);

            }

            m_ObjCommonTasks.WriteNetAppLog("Exit SendUpdatedCredenctial ", m_FileServerInfo.FileServerIPOrName, m_FileServerInfo.ServerOperatingSystem, m_FileServerInfo.str_ErrorFilePath);
        }
    }
}
