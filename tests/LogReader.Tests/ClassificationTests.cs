/*
 * Checks that each record for a changed file on a NetApp share ends with that file's content
 * classification. A file with a companion ':lp_ddc' file gets that file's lines as fields, and a
 * file without one gets fixed defaults. Both write events are by alice on vol_fin and pass the
 * Modify rule, so exactly two records are expected.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LogReader.Tests
{
    public class ClassificationTests
    {
        [Fact]
        public void RecordsOfChangedFilesCarryTheirContentClassification()
        {
            string strAgent = TestFiles.NetAppAgent("127.0.0.61");
            File.WriteAllText(strAgent + "/Sett.ndr", TestFiles.Rules("alice", "fin", "Modify"));
            File.WriteAllText(strAgent + "/ShareInfo.txt", "vol_fin#fin#fin\r\n");
            Directory.CreateDirectory("/127.0.0.61/fin");
            File.WriteAllText("/127.0.0.61/fin/cards.xlsx", "4111 1111 1111 1111");
            File.WriteAllText("/127.0.0.61/fin/cards.xlsx:lp_ddc", "Credit Card Number\nPCI DSS<LEP_CPS>GDPR<LEP_CPS>\n3\n5000\n");
            File.WriteAllText("/127.0.0.61/fin/menu.xlsx", "lunch");
            File.WriteAllText("/127.0.0.61/c$/auditlog/audit_vs1.xml", TestFiles.AuditLog(
                TestFiles.WriteEvent("alice", "(vol_fin);/cards.xlsx", 5),
                TestFiles.WriteEvent("alice", "(vol_fin);/menu.xlsx", 9)));

            List<string> pRecords = TestFiles.NetAppRecords(TestFiles.NetAppServer("127.0.0.61", strAgent), 2);

            Assert.Equal(2, pRecords.Count);
            Assert.Contains("\\\\127.0.0.61\\fin\\cards.xlsx|", pRecords[0]);
            // The four classification lines become fields after <IXDELOR_SEN>: each <LEP_CPS>
            // between list entries becomes <LEP_SEP>, and the trailing one is dropped.
            Assert.EndsWith("<IXDELOR_SEN>Credit Card Number<IXDELOR_SEP1>PCI DSS<LEP_SEP>GDPR<IXDELOR_SEP1>3<IXDELOR_SEP1>5000", pRecords[0]);
            Assert.Contains("\\\\127.0.0.61\\fin\\menu.xlsx|", pRecords[1]);
            Assert.EndsWith("<IXDELOR_SEN>No Sensitive Content<IXDELOR_SEP1>N/A<IXDELOR_SEP1>N/A<IXDELOR_SEP1>0", pRecords[1]);
        }
    }
}
