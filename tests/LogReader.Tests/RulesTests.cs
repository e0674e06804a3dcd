/*
 * Checks how a rules file is read and applied to file events. Each test writes rules XML as
 * Sett.ndr in a fresh temp folder, parses it with CReadRules, and asks CFilterEvents.IsFilterPass
 * whether a built event passes. Most rules start from TestFiles.Rules, a single user policy with
 * Rule_Id 7 and default lists, and change one list by string replacement, so each test varies only
 * the part under test.
 */
using System.IO;
using Xunit;

namespace LogReader.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Must match the default time list that TestFiles.Rules emits character for character.
        /// Otherwise Replace changes nothing and the test silently runs against the default list.
        /// </summary>
        private const string DefaultTime = "<Monitor_Time><List_Name>Default Monitoring Time List</List_Name></Monitor_Time>";
        /// <summary>
        /// Same exact-match requirement for the default file name list that the file-name test
        /// replaces.
        /// </summary>
        private const string DefaultFileNames = "<File_Name><List_Name>Default File Name List</List_Name><Exclude_Include>1</Exclude_Include></File_Name>";

        /// <summary>
        /// Prefixes the user with domain CORP, as TestFiles.Rules writes it. The fixed time of
        /// 10:00 lies before the 10:30 window in the time test, which is why the unchanged event
        /// fails there.
        /// </summary>
        private static CEventDetail Event(string strUser, string strWhat, string strPath)
        {
            return new CEventDetail { dateTime = "2026/12/01 10:00:00", UserName = "CORP\\" + strUser, What = strWhat, NewPath = strPath, OldPath = "", bIsDir = "File", ProcessName = "CIFS" };
        }

        /// <summary>
        /// Every call deletes and recreates the same folder, so the parse sees only the rules just
        /// written. The assembly-level setting that runs tests one at a time keeps tests from
        /// overwriting each other's Sett.ndr.
        /// </summary>
        private static CRulesData Read(string strRules)
        {
            string strRuleFile = Path.Combine(TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "rules-test")), "Sett.ndr");
            File.WriteAllText(strRuleFile, strRules);
            return new CReadRules().ReadRules(strRuleFile);
        }

        /// <summary>
        /// Discards the matched rule id. The test that checks which rule matched calls IsFilterPass
        /// directly instead.
        /// </summary>
        private static bool Pass(CRulesData objRules, CEventDetail objEvent)
        {
            string strRuleId = "0";
            return new CFilterEvents().IsFilterPass(objRules, objEvent, ref strRuleId, new FileServerInfo());
        }

        /// <summary>
        /// Type, start, end, month/week and set-week go into the time list verbatim; the month type
        /// is fixed at 1.
        /// </summary>
        private static string Time(string strType, string strStart, string strEnd, string strMonthWeek, string strSetWeek)
        {
            return "<Monitor_Time><List_Name>Office hours</List_Name><Monitor_Type>" + strType + "</Monitor_Type><Monitor_Start_Time>" + strStart +
                "</Monitor_Start_Time><Monitor_End_Time>" + strEnd + "</Monitor_End_Time><Monitor_Month_Week>" + strMonthWeek +
                "</Monitor_Month_Week><Monitor_Month_Type>1</Monitor_Month_Type><Monitor_Month_Set_Week>" + strSetWeek + "</Monitor_Month_Set_Week></Monitor_Time>";
        }

        [Fact]
        public void RulesFromSettNdrPassTheRulesUserEventAndDirectoryOnly()
        {
            CRulesData objRules = Read(TestFiles.Rules("alice", "fin\\reports", "Create", "Modify"));
            CFilterEvents objFilter = new CFilterEvents();
            FileServerInfo objServer = new FileServerInfo();

            // IsFilterPass writes the matching rule's Rule_Id into the ref argument, 7 from
            // TestFiles.Rules.
            string strRuleId = "0";
            Assert.True(objFilter.IsFilterPass(objRules, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strRuleId, objServer));
            Assert.Equal("7", strRuleId);

            // A separate id for the failing events shows that a failed match leaves the ref value
            // as it was passed in.
            string strOther = "0";
            // Each of these differs from the passing event in one way: another user, an event
            // missing from the list, or a path outside the directory list.
            Assert.False(objFilter.IsFilterPass(objRules, Event("bob", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strOther, objServer));
            Assert.False(objFilter.IsFilterPass(objRules, Event("alice", "Delete", @"\\127.0.0.1\fin\reports\q4.xlsx"), ref strOther, objServer));
            Assert.False(objFilter.IsFilterPass(objRules, Event("alice", "Create", @"\\127.0.0.1\hr\staff.xlsx"), ref strOther, objServer));
            Assert.Equal("0", strOther);
        }

        [Fact]
        public void EmptyFirstListEntriesAndSeveralPolicyRulesAreRead()
        {
            // The lists begin with empty elements, including empty File_Event and Folder_Event
            // entries. The reader must skip them and still read the entries that follow.
            string strFirstRule = "<Policy_Rule><Rule_Name>Finance</Rule_Name>" + DefaultTime +
                "<Directories><List_Name>Finance</List_Name><Exclude_Include>1</Exclude_Include><Directory/><Directory>fin\\reports</Directory></Directories>" +
                "<File_Name><List_Name>Default File Name List</List_Name><Exclude_Include>1</Exclude_Include><Name/></File_Name>" +
                "<File_Type><List_Name>Default File Type List</List_Name><Exclude_Include>1</Exclude_Include><Type/></File_Type>" +
                "<Processes><List_Name>Default Process List</List_Name><Exclude_Include>1</Exclude_Include><Process/></Processes>" +
                "<Events><List_Name>Finance events</List_Name><Exclude_Include>1</Exclude_Include><File_Event/><Folder_Event/><File_Event>Create</File_Event></Events></Policy_Rule>";
            // Inserting before the existing Policy_Rule gives one user policy two rules: Create
            // under fin\reports and Delete under hr.
            string strRules = TestFiles.Rules("alice", "hr", "Delete").Replace("<Policy_Rule>", strFirstRule + "<Policy_Rule>");
            CRulesData objRules = Read(strRules);

            Assert.True(Pass(objRules, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx")));
            Assert.True(Pass(objRules, Event("alice", "Delete", @"\\127.0.0.1\hr\staff.xlsx")));
            // Delete is listed only by the hr rule and fin\reports only by the other rule, so no
            // single rule passes. Each rule's lists are matched together, not merged.
            Assert.False(Pass(objRules, Event("alice", "Delete", @"\\127.0.0.1\fin\reports\q4.xlsx")));
        }

        [Fact]
        public void DirectoryUserAndFileNameListsMatchEveryEvent()
        {
            // The directory entry is a full UNC prefix rather than a share-relative path like the
            // other tests use.
            CRulesData objDirectory = Read(TestFiles.Rules("alice", @"\\127.0.0.1\fin\reports", "Create"));
            Assert.True(Pass(objDirectory, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx")));
            Assert.True(Pass(objDirectory, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx")));

            // User_Identity 3: everyone but the policies' users
            CRulesData objExcluded = Read(TestFiles.Rules("Alice", null, "Create").Replace("<User_Identity>1<", "<User_Identity>3<"));
            // The policy user is written Alice and the event user alice. The failure shows the
            // exclusion still applies, so user matching ignores case here.
            Assert.False(Pass(objExcluded, Event("alice", "Create", @"\\127.0.0.1\fin\q4.xlsx")));
            Assert.True(Pass(objExcluded, Event("bob", "Create", @"\\127.0.0.1\fin\q4.xlsx")));

            // The name list holds a bare file name, a full path and an .lnk name.
            CRulesData objNames = Read(TestFiles.Rules("alice", null, "Create", "Rename").Replace(DefaultFileNames,
                "<File_Name><List_Name>Reports</List_Name><Exclude_Include>1</Exclude_Include><Name>notes.txt</Name><Name>\\\\127.0.0.1\\fin\\reports\\q4.xlsx</Name><Name>links.lnk</Name></File_Name>"));
            Assert.True(Pass(objNames, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q4.xlsx")));
            CEventDetail objRename = Event("alice", "Rename", @"\\127.0.0.1\fin\reports\b.lnk");
            objRename.OldPath = @"\\127.0.0.1\fin\reports\a.txt";
            Assert.True(Pass(objNames, objRename));
            // This path differs from the listed full path only in its file name and fails, so that
            // entry does not match the whole folder.
            Assert.False(Pass(objNames, Event("alice", "Create", @"\\127.0.0.1\fin\reports\q3.xlsx")));
        }

        [Fact]
        public void MonitoringTimeWindowsAndTheLastWeekdayOfTheMonth()
        {
            // Type 1 window from 10:30 to 18:00 on the event's day. The default event at 10:00
            // fails, and the one at 11:00 passes.
            CRulesData objWindow = Read(TestFiles.Rules("alice", null, "Create").Replace(DefaultTime, Time("1", "2026/12/01 10:30:00", "2026/12/01 18:00:00", "", "")));
            CEventDetail objEarly = Event("alice", "Create", @"\\127.0.0.1\fin\q4.xlsx");
            Assert.False(Pass(objWindow, objEarly));
            CEventDetail objInside = Event("alice", "Create", @"\\127.0.0.1\fin\q4.xlsx");
            objInside.dateTime = "2026/12/01 11:00:00";
            Assert.True(Pass(objWindow, objInside));

            // Type 3 for December with Last-Monday. Start and end span the whole year, so only the
            // weekday rule decides.
            CRulesData objLastMonday = Read(TestFiles.Rules("alice", null, "Create").Replace(DefaultTime, Time("3", "2026/01/01 00:00:00", "2026/12/31 23:59:59", "December", "Last-Monday")));
            CEventDetail objMonday = Event("alice", "Create", @"\\127.0.0.1\fin\q4.xlsx");
            objMonday.dateTime = "2026/12/28 10:00:00";
            Assert.True(Pass(objLastMonday, objMonday));
            // One week earlier is still a Monday in December but not the last one, so it fails.
            objMonday.dateTime = "2026/12/21 10:00:00";
            Assert.False(Pass(objLastMonday, objMonday));
        }
    }
}
