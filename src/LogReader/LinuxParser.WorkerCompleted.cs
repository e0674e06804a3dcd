/*
 * Handles the end of each background worker run for Linux and NetApp servers, and converts Linux
 * permission text and ACL listings into numbers and a CLinuxACLInfo. Each completion handler
 * checks for a cancelled run, then a failed run, then a finished run, and writes a log line. Most
 * handlers call RunWorkerAsync again while m_FileServerInfo.ThreadRunning is true, so the worker
 * keeps looping until that flag is cleared. The NetApp handlers copy failures into the shared
 * m_ObjErrorDetail. When a cancelled worker finds ThreadRunning false, it clears its own flag, and
 * once the reader, writer and sender flags are all false, bAllThreadRunning is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Threading;
using ManageOntap;
using System.Text.RegularExpressions;

namespace LogReader
{
    public partial class LinuxParser : IDisposable
    {
        #region Linux Log Parser Code

        #region Event Handler For Linux
        /// <summary>
        /// Completion handler of the Linux reader worker. A cancelled run is only logged. A failed
        /// run is logged with the exception message and restarted only while ThreadRunning is true.
        /// A finished run is logged and not restarted. The empty catch swallows any exception
        /// thrown here, whether from logging or from RunWorkerAsync.
        /// </summary>
        private void M_ReaderRunWorkerCompletedForLinux(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    if (m_FileServerInfo.ThreadRunning)
                    {
                    }
                }
                else if (e.Error != null)
                {
                    // e.Error holds the exception thrown by the DoWork handler, and only its
                    // Message is logged.
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    // RunWorkerAsync can be called here because the completed event is raised
                    // after the worker is no longer busy; the new run uses the same DoWork
                    // handlers.
                    if (m_FileServerInfo.ThreadRunning)
                        m_ReaderWorkerProcess.RunWorkerAsync();
                }
                else
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion handler of the Linux writer worker. It logs like the reader handler, but a
        /// failed run restarts the writer without checking ThreadRunning, so only a cancelled or
        /// finished run ends its loop.
        /// </summary>
        private void M_WriterRunWorkerCompletedForLinux(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    if (m_FileServerInfo.ThreadRunning)
                    {
                    }
                }
                else if (e.Error != null)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    m_WriterWorkerProcess.RunWorkerAsync();
                }
                else
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion handler of the Linux sender worker, with the writer handler's rules:
        /// cancelled and finished runs are only logged, and a failed run is always restarted.
        /// </summary>
        private void M_SenderRunWorkerCompletedForLinux(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    if (m_FileServerInfo.ThreadRunning)
                    {
                    }
                }
                else if (e.Error != null)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    m_SenderWorkerProcess.RunWorkerAsync();
                }
                else
                {
                    m_ObjCommonTasks.WriteNetAppLog("Linux Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Event Handler for Net App

        /// <summary>
        /// Returns the same ThreadRunning flag that the NetApp handlers read when deciding whether
        /// to restart a worker.
        /// </summary>
        public bool bIsAuditInProgress()
        {
            return m_FileServerInfo.ThreadRunning;
        }

        /// <summary>
        /// Completion handler of the NetApp reader worker. While ThreadRunning is true, every
        /// outcome starts the reader again: cancelled, failed or finished. The reader therefore
        /// stops looping only after ThreadRunning has been cleared. The WriteStatus lines record
        /// the shared flags at the moment of completion.
        /// </summary>
        private void M_ReaderRunWorkerCompletedForNetApp(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                WriteStatus("Enter in M_ReaderRunWorkerCompletedForNetApp");
                WriteStatus("M_ReaderRunWorkerCompletedForNetApp  m_FileServerInfo.ThreadRunning -> " + m_FileServerInfo.ThreadRunning.ToString());
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp -> NetApp Thread is Canceled for");
                    // A cancel with ThreadRunning still true is treated as a restart, not a stop.
                    if (m_FileServerInfo.ThreadRunning)
                    {
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        
                        m_ReaderWorkerProcess.RunWorkerAsync();
                    }
                    else
                    {
                        // Only this branch clears the reader flag, and it requires both a cancel
                        // and ThreadRunning false. The flag is cleared before the check below so
                        // that the reader counts itself as stopped.
                        m_bReaderThreadRunning = false;
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        // Whichever worker clears its flag last also clears bAllThreadRunning. For
                        // example, reader and writer false with sender true leaves
                        // bAllThreadRunning set until m_bSenderThreadRunning is cleared.
                        if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                }
                else if (e.Error != null)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    // The failure goes into the shared m_ObjErrorDetail and replaces any earlier
                    // message, so it holds the latest failure reported by any NetApp handler.
                    m_ObjErrorDetail.bIsSuccess = false;
                    m_ObjErrorDetail.strErrorMessage = e.Error.Message;
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    // A failed run is retried while ThreadRunning is true; m_bReaderThreadRunning
                    // is not changed on this path.
                    if (m_FileServerInfo.ThreadRunning)
                    {
                        m_ReaderWorkerProcess.RunWorkerAsync();
                    }
                }
                else
                {
                    m_ObjCommonTasks.WriteNetAppLog("Reader NetApp Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_ReaderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    // A normally finished run starts again while ThreadRunning is true, which
                    // keeps the reader running continuously.
                    if (m_FileServerInfo.ThreadRunning)
                    {
                        m_ReaderWorkerProcess.RunWorkerAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion handler of the NetApp writer worker. It follows the reader handler's rules,
        /// using m_bWriterThreadRunning and m_WriterWorkerProcess in place of the reader's flag and
        /// worker.
        /// </summary>
        private void M_WriterRunWorkerCompletedForNetApp(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    if (m_FileServerInfo.ThreadRunning)
                    {

                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        m_WriterWorkerProcess.RunWorkerAsync();
                    }
                    else
                    {
                        // Cleared before the all-stopped check. If the reader and sender flags are
                        // already false, this makes bAllThreadRunning false.
                        m_bWriterThreadRunning = false;
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                }
                else if (e.Error != null)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    m_ObjErrorDetail.bIsSuccess = false;
                    m_ObjErrorDetail.strErrorMessage = e.Error.Message;
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    // On failure, only the restart depends on ThreadRunning; the running flags are
                    // left as they are.
                    if (m_FileServerInfo.ThreadRunning)
                        m_WriterWorkerProcess.RunWorkerAsync();

                }
                else
                {
                    m_ObjCommonTasks.WriteNetAppLog("Writer NetApp Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_WriterRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    if (m_FileServerInfo.ThreadRunning)
                    {
                        m_WriterWorkerProcess.RunWorkerAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion handler of the NetApp sender worker, with the same restart and flag rules as
        /// the reader and writer handlers. On a normal finish it also logs the ThreadRunning value
        /// that decides the restart.
        /// </summary>
        private void M_SenderRunWorkerCompletedForNetApp(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);

                    if (m_FileServerInfo.ThreadRunning)
                    {
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());

                        m_SenderWorkerProcess.RunWorkerAsync();
                    }
                    else
                    {
                        // With ThreadRunning false the cancel is final for the sender, and its
                        // flag takes part in the all-stopped check.
                        m_bSenderThreadRunning = false;
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                }
                else if (e.Error != null)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    m_ObjErrorDetail.bIsSuccess = false;
                    m_ObjErrorDetail.strErrorMessage = e.Error.Message;
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    if (m_FileServerInfo.ThreadRunning)
                        m_SenderWorkerProcess.RunWorkerAsync();

                }
                else
                {
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_SenderRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    m_ObjCommonTasks.WriteNetAppLog("Sender NetApp Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    m_ObjCommonTasks.WriteNetAppLog("m_FileServerInfo.ThreadRunning : " + m_FileServerInfo.ThreadRunning.ToString(), m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);

                    // Once ThreadRunning is false, a normal finish neither restarts the sender nor
                    // clears m_bSenderThreadRunning.
                    if (m_FileServerInfo.ThreadRunning)
                        m_SenderWorkerProcess.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion handler of the NetApp enable-audit worker. Unlike the other NetApp handlers,
        /// it never calls RunWorkerAsync, so a finished, failed or cancelled run is not restarted
        /// here. Failures are still copied into m_ObjErrorDetail. A cancel with ThreadRunning false
        /// also leads into the all-stopped check.
        /// </summary>
        private void M_EnableAuditRunWorkerCompletedForNetApp(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread is Canceled for ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    if (m_FileServerInfo.ThreadRunning)
                    {
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());

                    }
                    else
                    {
                        m_bSenderThreadRunning = false;
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                        WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                        if (!m_bReaderThreadRunning && !m_bWriterThreadRunning && !m_bSenderThreadRunning)
                        {
                            m_FileServerInfo.bAllThreadRunning = false;
                        }
                    }
                }
                else if (e.Error != null)
                {
                    // Same error recording as the other NetApp handlers, so a failure here also
                    // marks m_ObjErrorDetail unsuccessful.
                    m_ObjCommonTasks.WriteNetAppLog("NetApp Thread got Error : " + e.Error.Message + "  ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    m_ObjErrorDetail.bIsSuccess = false;
                    m_ObjErrorDetail.strErrorMessage = e.Error.Message;
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());
                    if (m_FileServerInfo.ThreadRunning)
                    {
                    }

                }
                else//thread competed.
                {
                    // A finished run is logged along with the current flags, and no state changes.
                    m_ObjCommonTasks.WriteNetAppLog("Enable Auditing NetApp Thread is completed : ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.ThreadRunning -> False .");
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_FileServerInfo.bAllThreadRunning ->  ." + m_FileServerInfo.bAllThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bReaderThreadRunning ->  ." + m_bReaderThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bWriterThreadRunning ->  ." + m_bWriterThreadRunning.ToString());
                    WriteStatus("M_EnableAuditRunWorkerCompletedForNetApp m_bSenderThreadRunning ->  ." + m_bSenderThreadRunning.ToString());


                    if (m_FileServerInfo.ThreadRunning)
                    {
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Common Function

        /// <summary>
        /// Returns true only when more than iTimeIntervalInMin minutes have passed since
        /// dLastWriteTime, and then moves dLastWriteTime to now so the caller's interval restarts.
        /// With an interval of 5 and a last time of 10:00, a call at 10:05:00 measures exactly 5,
        /// which is not more than 5, so it returns false. A call at 10:05:30 measures 5.5, returns
        /// true and stores 10:05:30. With an interval of 0, it returns true once any time has
        /// passed.
        /// </summary>
        private bool CheckTimeIntervalInMin(int iTimeIntervalInMin, ref DateTime dLastWriteTime)
        {
            bool bIntervalExceeded = false;
            try
            {

                if ((DateTime.Now - dLastWriteTime).TotalMinutes > iTimeIntervalInMin)
                {
                    bIntervalExceeded = true;
                    // DateTime.Now is read again here, so the stored time can be slightly later
                    // than the time used in the comparison.
                    dLastWriteTime = DateTime.Now;
                }

            }
            catch (Exception e)
            {
                // It is logged with empty server and path arguments, and the method returns false.
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRuleFileUpdate Error -> " + e.Message, "", OperatingSystem.NetApp, "");
            }
            return bIntervalExceeded;
        }

        /// <summary>
        /// Converts an ls-style permission string into three octal digits for owner, group and
        /// others. It returns an empty string when the text does not reduce to exactly nine bits.
        /// Example: "drwxr-x---+" loses the d and the +, becomes "111101000", splits into 111, 101
        /// and 000, and gives "750".
        /// </summary>
        private string GetSecurityStringToNumber(string str_Security)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enetr GetSecurityStringToNumber ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            string strSecurity = "";
            try
            {
                // Only a leading d or - is removed. Any other type letter stays, producing ten
                // characters and an empty result.
                if (str_Security.StartsWith("d") || str_Security.StartsWith("-"))
                {
                    str_Security = str_Security.Substring(1);
                }
                // TrimEnd removes every trailing +, and the next check removes every trailing .,
                // the ls markers for an ACL and a security context; neither carries permission
                // bits.
                if (str_Security.EndsWith("+"))
                {
                    str_Security = str_Security.TrimEnd('+');
                }
                if (str_Security.EndsWith("."))
                {
                    str_Security = str_Security.TrimEnd('.');
                }
                // Each - becomes 0 and each r, w or x becomes 1, so a bit's position alone says
                // which permission it is.
                str_Security = str_Security.Replace('-', '0');
                str_Security = str_Security.Replace('r', '1');
                str_Security = str_Security.Replace('w', '1');
                str_Security = str_Security.Replace('x', '1');
                // Lowercase s and t mean execute is set along with the special bit, so they count
                // as 1; uppercase S and T mean execute is not set and count as 0. The special bits
                // themselves are dropped.
                str_Security = str_Security.Replace('s', '1').Replace('t', '1').Replace('S', '0').Replace('T', '0');

                // Any other length leaves the result empty. Nine characters that still contain a
                // letter make Convert.ToByte throw a FormatException, and null input throws at
                // StartsWith; the catch handles both, so the result stays empty.
                if (str_Security.Length == 9)
                {
                    string strFirst = str_Security.Substring(0, 3);
                    var Owner = Convert.ToByte(strFirst, 2);
                    string strSecond = str_Security.Substring(3, 3);
                    var Group = Convert.ToByte(strSecond, 2);
                    string strThird = str_Security.Substring(6, 3);
                    var Everyone = Convert.ToByte(strThird, 2);
                    // The three values, each 0 to 7, are joined as text, so 6, 4 and 4 give "644".
                    strSecurity = Owner.ToString() + Group.ToString() + Everyone.ToString();
                }
            }
            catch (Exception Ex)
            {
                // On an exception, the partly converted text is discarded and an empty string is
                // returned.
                m_ObjCommonTasks.WriteNetAppLog("GetSecurityStringToNumber Error : " + Ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            m_ObjCommonTasks.WriteNetAppLog("Exit GetSecurityStringToNumber ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            return strSecurity;
        }

        /// <summary>
        /// Reads an ACL listing whose first line is an ls -l style line and whose other lines are
        /// getfacl-style entries, and fills a CLinuxACLInfo. The mode, owner and group always come
        /// from the first line. Extended entries are collected only when the mode ends in +.
        /// bISsuccess is true whenever no exception occurs, with or without extended entries.
        /// </summary>
        public CLinuxACLInfo GetACLSecurityDetail(string str_ACLFilePath)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enter GetACLSecurityDetail ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            CLinuxACLInfo objACLInfo = new CLinuxACLInfo();
            try
            {
                List<string> UserMask = new List<string>();
                List<string> UserExtended = new List<string>();
                List<string> GroupExtended = new List<string>();

                string strText = System.IO.File.ReadAllText(str_ACLFilePath);
                // Splitting on \n alone leaves a trailing \r on each line of a file with Windows
                // line endings. An empty file yields one empty line, which gives an empty mode,
                // owner and group.
                var arrText = Regex.Split(strText, "\n");
                int iTotalText = arrText.Count();
                var str_FirstLine = arrText.First();
                var arrSecurityString = Regex.Split(str_FirstLine, " ");
                // The mode is the text before the first single space, for example drwxrwxr-x+.
                objACLInfo.str_BasicSecurity = arrSecurityString.First();
                string str_Owner = "";
                string str_group = "";
                // Owner and group keep their empty values when the first line has fewer than four
                // columns.
                GetBasicOwnerGroupFromString(str_FirstLine, ref str_Owner, ref str_group);
                objACLInfo.str_BasicOwner = str_Owner;
                objACLInfo.str_BasicGroup = str_group;
                if (objACLInfo.str_BasicSecurity.EndsWith("+"))
                {
                    objACLInfo.bIsExtendedSecurity = true;
                    for (int i = 1; i < iTotalText; ++i)
                    {
                        string strValue = arrText[i];
                        // Skips comment lines, the base user::, group:: and other:: entries, and
                        // blank lines, because the base permissions already come from the mode
                        // string. Lines beginning default: match none of the branches below and
                        // are dropped as well.
                        if (!strValue.StartsWith("#") && !strValue.StartsWith("user::") &&
                            !strValue.StartsWith("group::") && !strValue.StartsWith("other::") &&
                            !string.IsNullOrEmpty(strValue))
                        {
                            // The skip above has already removed user:: and group::, so only named
                            // entries reach the user: and group: branches. Only the text after the
                            // prefix is kept, so mask::rwx stores rwx.
                            if (strValue.StartsWith("mask::"))
                            {
                                UserMask.Add(strValue.Substring(6));
                            }
                            else if (strValue.StartsWith("user:"))
                            {
                                //Backslash is being replaced by octal 134 and  White space is being replaced by octal 040. 
                                strValue = strValue.Replace(@"\134", @"\").Replace("\\040", " ");
                                // Octal escapes are decoded and the user: prefix is removed, so
                                // user:CORP\134svc\040acct:rw- is stored as CORP\svc acct:rw-.
                                UserExtended.Add(strValue.Substring(5));
                            }
                            else if (strValue.StartsWith("group:"))
                            {
                                //Backslash is being replaced by octal 134 and  White space is being replaced by octal 040. 
                                strValue = strValue.Replace(@"\134", @"\").Replace("\\040", " ");
                                // Decoded the same way as users, then the group: prefix is
                                // removed, so group:staff:r-x is stored as staff:r-x.
                                GroupExtended.Add(strValue.Substring(6));
                            }
                        }
                    }
                    // The lists are assigned only for an extended ACL; otherwise these properties
                    // keep the values CLinuxACLInfo starts with.
                    objACLInfo.pExtendedMask = UserMask;
                    objACLInfo.pExtendedUserSecurity = UserExtended;
                    objACLInfo.pExtendedGroupSecurity = GroupExtended;
                }
                objACLInfo.bISsuccess = true;
            }
            catch (Exception Ex)
            {
                // A missing or unreadable file ends here, logged, with bISsuccess false; fields
                // set before the exception are still returned.
                objACLInfo.bISsuccess = false;
                m_ObjCommonTasks.WriteNetAppLog("GetACLSecurityDetail Error : " + Ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            }
            // A full garbage collection is forced on every call, after success or failure.
            GC.Collect();
            m_ObjCommonTasks.WriteNetAppLog("Exit GetACLSecurityDetail ", m_FileServerInfo.FileServerIPOrName, OperatingSystem.Linux, m_FileServerInfo.str_ErrorFilePath);
            return objACLInfo;
        }

        /// <summary>
        /// Owner and group columns of an ls -l style line: drwxrwxr-x+ 2 alice staff ...
        /// </summary>
        private void GetBasicOwnerGroupFromString(string str_Line, ref string str_Owner, ref string str_Group)
        {
            // Spaces and tabs both separate columns, and runs of blanks create no empty columns.
            // For example, "drwxr-x---+ 2 root wheel 4096" gives owner root from column 2 and
            // group wheel from column 3.
            string[] arrColumns = str_Line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // At least four columns are needed; with fewer, both refs keep the values the caller
            // passed in.
            if (arrColumns.Length > 3)
            {
                str_Owner = arrColumns[2];
                str_Group = arrColumns[3];
            }
        }
        #endregion

        #endregion
    }
}
