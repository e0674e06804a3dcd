using System.IO;
using Xunit;

namespace LogReader.Tests
{
    public class RulesTests
    {
        private static CEventDetail Event(string strUser, string strWhat, string strPath)
        {
            return new CEventDetail { dateTime = "2026/12/01 10:00:00", UserName = "CORP\\" + strUser, What = strWhat, NewPath = strPath, OldPath = "", bIsDir = "File", ProcessName = "CIFS" };
        }

        [Fact]
        public void RulesFromSettNdrPassTheRulesUserEventAndDirectoryOnly()
        {
            string strRuleFile = Path.Combine(TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "rules-test")), "Sett.ndr");
            File.WriteAllText(strRuleFile, TestFiles.Rules("alice", "fin\\reports", "Create", "Modify"));
            CRulesData objRules = new CReadRules().ReadRules(strRuleFile);
            CFilterEvents objFilter = new CFilterEvents();
            FileServerInfo objServer = new FileServerInfo();

            string strRuleId = "0";
            Assert.True(objFilter.IsFilterPass(objRules, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strRuleId, objServer));
            Assert.Equal("7", strRuleId);

            string strOther = "0";
            Assert.False(objFilter.IsFilterPass(objRules, Event("bob", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strOther, objServer));
            Assert.False(objFilter.IsFilterPass(objRules, Event("alice", "Delete", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strOther, objServer));
            Assert.False(objFilter.IsFilterPass(objRules, Event("alice", "Create", @"\\127.0.0.1\hr\staff.xlsx"), ref strOther, objServer));
            Assert.Equal("0", strOther);
        }
    }
}
