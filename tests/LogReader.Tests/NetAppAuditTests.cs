/*
 * Runs the NetApp parser over audit logs placed on the fake filer's c$ share and checks the
 * records it sends. Each record names the file as \\server\share\path, with the volume in
 * parentheses replaced by the share that ShareInfo.txt maps it to, and gives the user with a CORP\
 * prefix. The last test takes the shares from the filer through the NaServer stub instead of a
 * written ShareInfo.txt.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LogReader.Tests
{
    public class NetAppAuditTests
    {
        [Fact]
        public void StartAuditSendsRecordsOfTheEventsTheRulesPassOnly()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.21");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", "fin\\reports", "Create", "Modify"));
            // Each ShareInfo line is volume#junction path without its slash#share name, as the
            // filer case at the end shows.
            File.WriteAllText(strAgent + "/ShareInfo.txt", "vol_fin#fin#fin\r\nvol_hr#hr#hr\r\n");
            // Of these six events, bob's is dropped by the user rule and the vol_hr one by the
            // fin\reports path rule, which leaves four.
            File.WriteAllText("/127.0.0.21/c$/auditlog/audit_vs1.xml", TestFiles.AuditLog(
                TestFiles.CreateEvent("alice", "(vol_fin);/reports/budget.xlsx", 1),
                TestFiles.WriteEvent("alice", "(vol_fin);/reports/q4.xlsx", 5),
                TestFiles.WriteEvent("bob", "(vol_fin);/reports/q3.xlsx", 9),
                TestFiles.WriteEvent("alice", "(vol_hr);/staff/salaries.xlsx", 13),
                TestFiles.CreateEvent("alice", "(vol_fin);/reports/plan.xlsx", 1).Replace("T10:00:01", "T10:20:01"),
                TestFiles.CreateEvent("alice", "(vol_fin);/reports/plan.xlsx", 1).Replace("T10:00:01", "T10:30:01")));

            List<string> pRecords = TestFiles.NetAppRecords(TestFiles.NetAppServer("127.0.0.21", strAgent), 4);

            Assert.Equal("Success : ", File.ReadAllText(strAgent + "/Result.log"));
            Assert.Equal(4, pRecords.Count);
            Assert.StartsWith("Record: '2026-12-01T10:00:01'|CORP\\alice|CRZ|\\\\127.0.0.21\\fin\\reports\\budget.xlsx|", pRecords[0]);
            Assert.StartsWith("Record: '2026-12-01T10:00:05'|CORP\\alice|MDZ|\\\\127.0.0.21\\fin\\reports\\q4.xlsx|", pRecords[1]);
            Assert.Contains("|7|", pRecords[1]);
            // a file created again ten minutes later is no duplicate
            Assert.StartsWith("Record: '2026-12-01T10:20:01'|CORP\\alice|CRZ|\\\\127.0.0.21\\fin\\reports\\plan.xlsx|", pRecords[2]);
            Assert.StartsWith("Record: '2026-12-01T10:30:01'|CORP\\alice|CRZ|\\\\127.0.0.21\\fin\\reports\\plan.xlsx|", pRecords[3]);
            // The audit log file is deleted once its records are sent.
            Assert.False(File.Exists("/127.0.0.21/c$/auditlog/audit_vs1.xml"));
        }

        [Fact]
        public void AVolumeUnderSeveralSharesGivesARecordForEachShare()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.23");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", null, "Modify", "Rename"));
            // Two lines map vol_fin to the shares fin and finance, so the one event yields a
            // record under each.
            File.WriteAllText(strAgent + "/ShareInfo.txt", "vol_fin#fin#fin\r\nvol_fin#fin#finance\r\n");
            File.WriteAllText("/127.0.0.23/c$/auditlog/audit_vs1.xml", TestFiles.AuditLog(TestFiles.WriteEvent("alice", "(vol_fin);/reports/q4.xlsx", 5)));

            List<string> pRecords = TestFiles.NetAppRecords(TestFiles.NetAppServer("127.0.0.23", strAgent), 2);

            Assert.Equal(2, pRecords.Count);
            Assert.StartsWith("Record: '2026-12-01T10:00:05'|CORP\\alice|MDZ|\\\\127.0.0.23\\fin\\reports\\q4.xlsx|", pRecords[0]);
            Assert.StartsWith("Record: '2026-12-01T10:00:05'|CORP\\alice|MDZ|\\\\127.0.0.23\\finance\\reports\\q4.xlsx|", pRecords[1]);
        }

        [Fact]
        public void WithManagementAccessTheSharesComeFromTheFiler()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.22");
            TestFiles.Filer("127.0.0.22", "NetApp Release 9.1: Tue Feb 28 05:27:18 UTC 2017",
                "<volume name=\"vol_fin\" junction-path=\"/fin\" aggregate=\"aggr1\" creation-time=\"1700000000\"/>" +
                "<cifs-share share-name=\"finance\" path=\"/fin\" share-properties=\"browsable\"/>" +
                "<cifs-share share-name=\"c$\" path=\"/\" share-properties=\"browsable\"/>");
            Directory.CreateDirectory("/127.0.0.22/c$/auditlog");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", "finance\\reports", "Modify"));
            File.WriteAllText("/127.0.0.22/c$/auditlog/audit_vs1.xml", TestFiles.AuditLog(TestFiles.WriteEvent("alice", "(vol_fin);/reports/q4.xlsx", 5)));

            FileServerInfo objServer = TestFiles.NetAppServer("127.0.0.22", strAgent);
            // With management access, the share map is rebuilt from the filer's volumes and CIFS
            // shares: finance at /fin matches vol_fin's junction path, while c$ at / gets no line,
            // as the ShareInfo check shows.
            objServer.bIsManagementAccess = true;
            List<string> pRecords = TestFiles.NetAppRecords(objServer, 1);

            Assert.Equal("vol_fin#fin#finance\r\n", File.ReadAllText(strAgent + "/ShareInfo.txt"));
            Assert.Single(pRecords);
            // The rule's finance\reports path matches because the record uses the share name
            // finance taken from the filer.
            Assert.StartsWith("Record: '2026-12-01T10:00:05'|CORP\\alice|MDZ|\\\\127.0.0.22\\finance\\reports\\q4.xlsx|", pRecords[0]);
        }
    }
}
