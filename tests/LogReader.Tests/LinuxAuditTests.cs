/*
 * Feeds the Linux parser auditd events as a server would. Event appends each event to a raw and an
 * interpreted ausearch text, and Audit packs both into a .tgz on the server's LFSAgent share and
 * collects the records the parser sends to a Listener. Every Event call must come before Audit,
 * which writes the logs once. A separate case parses an ACL listing file.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace LogReader.Tests
{
    public class LinuxAuditTests
    {
        /// <summary>
        /// Both builders grow with each Event call: the raw text gets only the SYSCALL line, and
        /// the interpreted text gets the PROCTITLE, PATH, CWD and SYSCALL lines.
        /// </summary>
        private readonly StringBuilder m_Raw = new StringBuilder();
        private readonly StringBuilder m_Interpreted = new StringBuilder();

        /// <summary>
        /// One event in the raw and the interpreted (-i) ausearch outputs, at 2026-12-01 10:00:SECOND; PATH records
        /// "item|name|mode|owner|group|objtype" in ausearch's order, cwd /srv/fin
        /// </summary>
        private void Event(int iSerial, int iSecond, string strSysCall, string strExe, string strUser, string strArgs, params string[] strPaths)
        {
            string strStamp = "12/01/2026 10:00:" + iSecond.ToString("00") + ".123:" + iSerial;
            m_Raw.Append("----\ntime->Tue Dec  1 10:00:" + iSecond.ToString("00") + " 2026\ntype=SYSCALL msg=audit(17965800" + iSecond.ToString("00") + ".123:" + iSerial + "): arch=c000003e success=yes exit=0 key=\"lep\"\n");
            m_Interpreted.Append("----\ntype=PROCTITLE msg=audit(" + strStamp + ") : proctitle=" + strExe + "\n");
            foreach (string strPath in strPaths)
            {
                // f[0] to f[5] are item, name, mode, owner, group and objtype. The inode joins 4,
                // the serial and the item, so serial 101 with item 1 gives inode 41011.
                string[] f = strPath.Split('|');
                m_Interpreted.Append("type=PATH msg=audit(" + strStamp + ") : item=" + f[0] + " name=" + f[1] + " inode=4" + iSerial + f[0] + " dev=fd:00 mode=" + f[2] + " ouid=" + f[3] + " ogid=" + f[4] + " rdev=00:00 objtype=" + f[5] + "\n");
            }
            m_Interpreted.Append("type=CWD msg=audit(" + strStamp + ") : cwd=/srv/fin\n");
            // items counts the PATH lines just written, and the user goes into euid and fsuid
            // while uid stays root.
            m_Interpreted.Append("type=SYSCALL msg=audit(" + strStamp + ") : arch=x86_64 syscall=" + strSysCall + " success=yes exit=0 a0=0x7ffd " + strArgs + " items=" + strPaths.Length +
                " ppid=1 pid=2" + iSerial + " auid=unset uid=root gid=root euid=" + strUser + " suid=root fsuid=" + strUser + " egid=staff sgid=root fsgid=staff tty=(none) ses=unset comm=x exe=" + strExe + " key=lep\n");
        }

        /// <summary>
        /// The Linux server ADDRESS with its agent share LFSAgent (CommSett.txt naming this agent, the rules, the bundle
        /// of the events), the agent's folder with the extractor; runs StartAudit and returns the records received
        /// </summary>
        private List<string> Audit(string strAddress, int iRecords)
        {
            string strShare = TestFiles.NewFolder("/" + strAddress + "/LFSAgent");
            string strAgent = TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "agent-tests", strAddress));
            // 7zg.exe is copied from the test's working directory, so it must be present there.
            File.Copy("7zg.exe", strAgent + "/7zg.exe");
            File.WriteAllText(strShare + "/Sett.ndr", TestFiles.Rules("alice", null, "Create", "Rename", "Security Change (Permissions)", "Security Change (Owner)"));
            string strLogs = TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "ausearch-" + strAddress));
            File.WriteAllText(strLogs + "/20261201.log", m_Raw.ToString());
            File.WriteAllText(strLogs + "/20261201i.log", m_Interpreted.ToString());
            // With -C the archive holds the two log names without folders, and WaitForExit makes
            // the .tgz complete before the parser starts.
            Process.Start("tar", "-C " + strLogs + " -czf " + Directory.CreateDirectory(strShare + "/AuditLogs").FullName + "/20261201LEP.tgz 20261201.log 20261201i.log").WaitForExit();

            using (Listener objListener = new Listener(strAgent))
            {
                // The Listener has just written CommSett.txt into the agent folder, so the copy on
                // the share names its port.
                File.Copy(strAgent + "/CommSett.txt", strShare + "/CommSett.txt");
                LinuxParser objParser = new LinuxParser(TestFiles.LinuxServer(strAddress, strAgent, "secret"), new ErrorDetail());
                objParser.StartAudit();
                List<string> pRecords = objListener.WaitFor("Record: ", iRecords, 60);
                objParser.StopThread(false);
                objParser.StopInstance(true);
                Assert.Equal("Success : ", File.ReadAllText(strAgent + "/Result.log"));
                // After a successful run, the archive on the share, its copy in the agent folder
                // and the extracted .tar are all gone.
                Assert.False(File.Exists(strShare + "/AuditLogs/20261201LEP.tgz"));
                Assert.False(File.Exists(strAgent + "/LFSAgent/20261201.tgz"));
                Assert.False(File.Exists(strAgent + "/LFSAgent/20261201/20261201.tar"));
                return pRecords;
            }
        }

        [Fact]
        public void StartAuditSendsRecordsOfTheAuditdEventsTheRulesPass()
        {
            Event(101, 1, "open", "/usr/sbin/smbd", "alice", "a1=O_RDWR|O_CREAT|O_EXCL", "1|q4.xlsx|file,644|alice|staff|CREATE", "0|/srv/fin/|dir,775|root|staff|PARENT");
            // The rename record takes its old path from the DELETE item and its new path from the
            // CREATE item.
            Event(102, 5, "rename", "/usr/sbin/smbd", "alice", "a1=0x55d0", "3|q4-final.xlsx|file,644|alice|staff|CREATE", "2|q4.xlsx|file,644|alice|staff|DELETE",
                "1|/srv/fin/|dir,775|root|staff|PARENT", "0|/srv/fin/|dir,775|root|staff|PARENT");
            // a1=0600 is the new mode, so the record reports 644 to 600 and its after part shows
            // 600.
            Event(103, 9, "chmod", "/usr/bin/chmod", "alice", "a1=0600", "0|q4-final.xlsx|file,644|alice|staff|NORMAL");
            // The rules pass only alice, so bob's event 104 gives no record and three records are
            // awaited.
            Event(104, 13, "open", "/usr/sbin/smbd", "bob", "a1=O_RDWR|O_CREAT|O_EXCL", "1|notes.txt|file,644|bob|staff|CREATE", "0|/srv/fin/|dir,775|root|staff|PARENT");

            List<string> pRecords = Audit("127.0.0.41", 3);

            Assert.Equal(new[] {
                "Record: '2026-12-01T10:00:01'|alice|CR|\\srv\\fin\\q4.xlsx||/usr/sbin/smbd|7|NA|644-X-alice-X-staff%LNX%644-X-alice-X-staff#",
                "Record: '2026-12-01T10:00:05'|alice|RE|\\srv\\fin\\q4.xlsx|\\srv\\fin\\q4-final.xlsx|/usr/sbin/smbd|7|NA|644-X-alice-X-staff%LNX%644-X-alice-X-staff#",
                "Record: '2026-12-01T10:00:09'|alice|MS|\\srv\\fin\\q4-final.xlsx||/usr/bin/chmod|7|Owner : alice ; Group : staff ; Security changed from 644 to 600|644-X-alice-X-staff%LNX%600-X-alice-X-staff#" },
                pRecords);
        }

        [Fact]
        public void FolderCreateOwnerChangeAndHexModeAreParsedAndLocalEventsSkipped()
        {
            Event(201, 1, "mkdir", "/usr/sbin/smbd", "alice", "a1=0x1ed", "1|q1|dir,755|alice|staff|CREATE", "0|/srv/fin/|dir,775|root|staff|PARENT");
            // This open by /usr/bin/cp gives no record, while the chown and chmod by local tools
            // below do.
            Event(202, 5, "open", "/usr/bin/cp", "alice", "a1=O_WRONLY|O_CREAT", "1|copy.xlsx|file,644|alice|staff|CREATE", "0|/srv/fin/|dir,775|root|staff|PARENT");
            // chown's a1 names the new owner, so the folder record (FOS) says the owner changed
            // from alice to bob.
            Event(203, 9, "chown", "/usr/bin/chown", "alice", "a1=bob a2=unset", "0|q1|dir,755|alice|staff|NORMAL");
            // a2=0x1c0 is a hex mode: 0x1c0 is 448, which is 700 in octal, so 755 goes to 700. The
            // absolute name /srv/fin/q1 yields the same path as the relative q1.
            Event(204, 13, "fchmodat", "/usr/bin/chmod", "alice", "a1=0x55d0 a2=0x1c0", "0|/srv/fin/q1|dir,755|bob|staff|NORMAL");

            List<string> pRecords = Audit("127.0.0.42", 3);
            // 0x1000000 is 2^24, which is 8^8, so in octal it is 1 followed by eight zeros.
            Assert.Equal("100000000", new CommonTasks().HexaDecimalToOctal("1000000"));

            Assert.Equal(new[] {
                "Record: '2026-12-01T10:00:01'|alice|FCR|\\srv\\fin\\q1||/usr/sbin/smbd|7|NA|755-X-alice-X-staff%LNX%755-X-alice-X-staff#",
                "Record: '2026-12-01T10:00:09'|alice|FOS|\\srv\\fin\\q1||/usr/bin/chown|7|Owner changed from alice to bob; |755-X-alice-X-staff%LNX%755-X-bob-X-staff#",
                "Record: '2026-12-01T10:00:13'|alice|FMS|\\srv\\fin\\q1||/usr/bin/chmod|7|Owner : bob ; Group : staff ; Security changed from 755 to 700|755-X-bob-X-staff%LNX%700-X-bob-X-staff#" },
                pRecords);
        }

        [Fact]
        public void AclFileGivesOwnerGroupAndExtendedEntries()
        {
            string strAcl = Path.Combine(TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "acl-test")), "301.acl");
            // The listing line gives owner, group and mode string. user:CORP\134bob uses getfacl's
            // octal escape 134 for a backslash and comes back as CORP\bob, while the user::,
            // group:: and other:: entries appear in neither extended list.
            File.WriteAllText(strAcl, "drwxrwxr-x+ 2 alice   staff 4096 Dec  1 10:00 q1\n# file: srv/fin/q1\nuser::rwx\nuser:CORP\\134bob:r-x\ngroup::rwx\nmask::rwx\nother::r-x\n");
            FileServerInfo objServer = new FileServerInfo { DllCurrentPath = Path.GetTempPath(), FileServerIPOrName = "127.0.0.43", ServerOperatingSystem = OperatingSystem.Linux };
            CLinuxACLInfo objAcl = new LinuxParser(objServer, new ErrorDetail()).GetACLSecurityDetail(strAcl);

            Assert.True(objAcl.bISsuccess);
            Assert.Equal("alice", objAcl.str_BasicOwner);
            Assert.Equal("staff", objAcl.str_BasicGroup);
            Assert.Equal("drwxrwxr-x+", objAcl.str_BasicSecurity);
            Assert.Equal(new[] { "CORP\\bob:r-x" }, objAcl.pExtendedUserSecurity);
            Assert.Equal(new[] { "rwx" }, objAcl.pExtendedMask);
        }
    }
}
