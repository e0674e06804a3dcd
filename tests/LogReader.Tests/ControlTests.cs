/*
 * Exercises the parser's control calls against fake servers: stopping once the rules file is gone,
 * starting with an INITIALIZE flag that clears old audit logs, a logon failure that clears after
 * updated credentials, and reading a registry value. The NetApp cases watch the status lines a
 * Listener receives, while the Linux logon case polls GetConnectionStatus through Within.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace LogReader.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Polls the condition every 500 ms until the seconds have passed and then checks it once
        /// more, so Within(10, ...) makes about 21 checks and returns at the first true one.
        /// </summary>
        private static bool Within(int iSeconds, Func<bool> fCondition)
        {
            for (DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds); DateTime.Now < dtEnd; Thread.Sleep(500))
            {
                if (fCondition())
                {
                    return true;
                }
            }
            return fCondition();
        }

        [Fact]
        public void StopEndsTheWorkersAndSendsTheStopStatusWhenTheRulesAreGone()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.51");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", null, "Modify"));
            File.WriteAllText(strAgent + "/ShareInfo.txt", "vol_fin#fin#fin\r\n");
            using (Listener objListener = new Listener(strAgent))
            {
                // the console's first address refuses: the status goes through the next one
                File.WriteAllText(strAgent + "/CommSett.txt", File.ReadAllText(strAgent + "/CommSett.txt").Replace("<IP0>127.0.0.1", "<IP0>127.0.0.9"));
                LinuxParser objParser = new LinuxParser(TestFiles.NetAppServer("127.0.0.51", strAgent), new ErrorDetail());
                objParser.StartAudit();
                Assert.True(objParser.bIsAuditInProgress());

                // With the rules file gone, StopThread alone must already clear the in-progress
                // flag, before StopInstance is called.
                File.Delete(strAgent + "/Sett.ndr");
                objParser.StopThread(false);
                Assert.False(objParser.bIsAuditInProgress());
                // Counts calls to IsDllWorkFinished, starting at 1 and adding one per false
                // answer, so the assertion allows at most 11 calls with no wait between them.
                int iCalls = 1;
                while (!objParser.IsDllWorkFinished() && iCalls < 12)
                {
                    iCalls++;
                }
                Assert.True(iCalls < 12);
                objParser.StopInstance(true);
                objParser.Dispose();

                // One STOP status must arrive within 5 seconds after the parser is disposed.
                Assert.Single(objListener.WaitFor("Status: STOP//AGNT", 1, 5));
            }
        }

        [Fact]
        public void InitializeDiscardsTheBacklogOfAuditLogsAndSendsTheStartStatus()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.52");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", null, "Modify"));
            File.WriteAllText(strAgent + "/ShareInfo.txt", "vol_fin#fin#fin\r\n");
            // This audit log is waiting before the start; with INITIALIZE present it must be
            // deleted unsent, so no record may arrive in the 5 seconds checked below.
            File.WriteAllText("/127.0.0.52/c$/auditlog/audit_old.xml", TestFiles.AuditLog(TestFiles.WriteEvent("alice", "(vol_fin);/q4.xlsx", 5)));
            File.WriteAllText(strAgent + "/INITIALIZE", "");
            using (Listener objListener = new Listener(strAgent))
            {
                LinuxParser objParser = new LinuxParser(TestFiles.NetAppServer("127.0.0.52", strAgent), new ErrorDetail());
                objParser.Initialize(true);
                objParser.StartAudit();
                Assert.Single(objListener.WaitFor("Status: STAT//AGNT", 1, 10));
                Assert.Empty(objListener.WaitFor("Record: ", 1, 5));
                objParser.StopThread(false);
                objParser.StopInstance(true);

                Assert.False(File.Exists("/127.0.0.52/c$/auditlog/audit_old.xml"));
                Assert.False(File.Exists(strAgent + "/INITIALIZE"));
            }
        }

        [Fact]
        public void LogonFailureShowsInTheStatusUntilUpdatedCredentialsConnect()
        {
            TestFiles.NewFolder("/127.0.0.53");
            // The logon file pairs the account with the password 'right', while the server below
            // is built with 'wrong'.
            File.WriteAllText("/127.0.0.53/logon", "CORP\\agent right\n");
            string strAgent = TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "agent-tests", "127.0.0.53"));
            FileServerInfo objServer = TestFiles.LinuxServer("127.0.0.53", strAgent, "wrong");
            LinuxParser objParser = new LinuxParser(objServer, new ErrorDetail());
            objParser.StartAudit();

            // A true connection status marks the failed logon here, yet the audit stays in
            // progress and the error detail still reports success.
            Assert.True(Within(10, () => objParser.GetConnectionStatus()));
            Assert.True(objParser.bIsAuditInProgress());
            Assert.True(objParser.GetErrorDetail().bIsSuccess);
            Assert.Equal("linux", objParser.AddedServerName);
            objParser.bServRestart(true);
            Assert.True(objParser.bServRestartStatus());

            objParser.SendUpdatedCredenctial("CORP", "CORP\\agent", "right");
            Assert.Equal("right", objServer.DomainPassword);
            // The share's AuditLogs folder is also created before the wait of up to 45 seconds for
            // the status to turn false.
            Directory.CreateDirectory("/127.0.0.53/LFSAgent/AuditLogs");
            Assert.True(Within(45, () => !objParser.GetConnectionStatus()));
            objParser.StopThread(false);
            objParser.StopInstance(true);
        }

        [Fact]
        public void ReadStatusFromRegistryReadsTheAuditorsKey()
        {
            // Writes under HKLM, so the test needs the right to create that key; a value that is
            // missing reads back as an empty string.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Sysazo\FileSystemAuditor").SetValue("TestStatus", "Running");
            LinuxParser objParser = new LinuxParser(new FileServerInfo { DllCurrentPath = Path.GetTempPath(), FileServerIPOrName = "127.0.0.54", ServerOperatingSystem = OperatingSystem.Linux }, new ErrorDetail());

            Assert.Equal("Running", objParser.ReadStatusFromRegistry("TestStatus"));
            Assert.Equal("", objParser.ReadStatusFromRegistry("NoSuchValue"));
        }
    }
}
