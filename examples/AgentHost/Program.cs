// The host service's part and no more: fills a FileServerInfo from a settings file (Name=Value lines, the
// property names of FileServerInfo), creates LinuxParser, calls StartAudit(), prints Result.log and the
// ErrorDetail; for StartAudit keeps the agent running until Enter or SIGTERM, then stops it as the host does.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using LogReader;
using Mono.Unix;
using Mono.Unix.Native;

namespace AgentHost
{
    /// <summary>
    /// Runs one parser operation against a file server from the command line, the way the host
    /// service does. Main sets FileServerInfo properties by reflection from the settings file in
    /// args[0], builds LinuxParser with a fresh ErrorDetail and calls StartAudit. Unless a
    /// StartAudit left an audit running, it returns 0 or 1 from bIsSuccess. Otherwise it waits for
    /// a stop request, then calls StopThread, waits for IsDllWorkFinished, and calls StopInstance
    /// and Dispose, in that order.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            FileServerInfo objFileServerInfo = new FileServerInfo();
            objFileServerInfo.ObjSQLCredentialDetail = new CSQLCredentialDetail();
            foreach (string strLine in File.ReadAllLines(args[0]))
            {
                // A split count of 2 keeps later '=' signs in the value, so "Password=a=b" gives
                // value "a=b"; a line with no '=' is skipped.
                string[] arrSetting = strLine.Split(new[] { '=' }, 2);
                if (strLine.TrimStart().StartsWith("#") || arrSetting.Length != 2)
                {
                    continue;
                }
                // Property lookup is case-sensitive, and an unknown name ends the run with exit
                // code 2.
                PropertyInfo objProperty = typeof(FileServerInfo).GetProperty(arrSetting[0].Trim());
                if (objProperty == null)
                {
                    Console.Error.WriteLine("Unknown setting: " + arrSetting[0].Trim());
                    return 2;
                }
                string strValue = arrSetting[1].Trim();
                // A value that cannot be converted throws out of Main.
                objProperty.SetValue(objFileServerInfo, objProperty.PropertyType.IsEnum ? Enum.Parse(objProperty.PropertyType, strValue) : Convert.ChangeType(strValue, objProperty.PropertyType));
            }

            LinuxParser objParser = new LinuxParser(objFileServerInfo, new ErrorDetail());
            Console.WriteLine("StartAudit: " + objFileServerInfo.Opration_Name + " on " + objParser.AddedServerName);
            objParser.StartAudit();

            string strResultFile = objParser.m_NetAppFilerFolderPath + "\\Result.log";
            Console.WriteLine("Result.log: " + (File.Exists(strResultFile) ? File.ReadAllText(strResultFile) : "(none)"));
            ErrorDetail objErrorDetail = objParser.GetErrorDetail();
            Console.WriteLine("ErrorDetail: bIsSuccess=" + objErrorDetail.bIsSuccess + " strErrorMessage=" + objErrorDetail.strErrorMessage);
            Console.WriteLine("LogVolumeName: " + objFileServerInfo.LogVolumeName);
            // Only a StartAudit that left an audit in progress goes on to wait.
            if (objFileServerInfo.Opration_Name != "StartAudit" || !objParser.bIsAuditInProgress())
            {
                return objErrorDetail.bIsSuccess ? 0 : 1;
            }

            Console.WriteLine("Auditing; Enter or SIGTERM stops the agent.");
            ManualResetEvent objStop = new ManualResetEvent(false);
            // ReadLine returns null at end of input, so with stdin closed only a signal can stop
            // the agent.
            new Thread(() => { if (Console.ReadLine() != null) objStop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => { UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) }); objStop.Set(); }) { IsBackground = true }.Start();
            objStop.WaitOne();

            Console.WriteLine("Stopping");
            objParser.StopThread(false);
            // Polls with no delay or timeout until the parser reports its work finished.
            while (!objParser.IsDllWorkFinished())
            {
            }
            objParser.StopInstance(true);
            objParser.Dispose();
            Console.WriteLine("Stopped");
            return 0;
        }
    }
}
