/*
 * Checks the validation and detection operations that StartAudit runs for a filer described by
 * files on disk. Each test writes the filer's ontap.xml and folders under a root named after its
 * address, then runs one operation through LinuxParser as the host does. It then checks the
 * ErrorDetail, the updated FileServerInfo, the rewritten ontap.xml, or the message in Result.log.
 * Each test uses its own address, so their folders do not mix.
 */
using System.IO;
using Xunit;

namespace LogReader.Tests
{
    public class ValidateAndDetectTests
    {
        /// <summary>
        /// Its aggregate name aggr1 is the AggregateName that NetAppServer sets. No audit element
        /// is present unless a test appends one.
        /// </summary>
        private const string Volumes = "<aggregate name=\"aggr1\"/><volume name=\"vol_fin\" junction-path=\"/fin\" aggregate=\"aggr1\" creation-time=\"1700000000\"/>";

        /// <summary>
        /// Runs OPERATION in MODE through StartAudit as the host does; returns the ErrorDetail
        /// </summary>
        private static ErrorDetail Run(string strAddress, string strOperation, Enum_Config_Mode eMode, bool bManagementAccess, string strPassword, out FileServerInfo objServer)
        {
            // The agent folder is recreated on each run, so Result.log holds only this run's
            // message. That is why tests read it between runs on the same address.
            objServer = TestFiles.NetAppServer(strAddress, TestFiles.NewFolder(Path.Combine(Path.GetTempPath(), "agent-tests", strAddress)));
            // Overrides the operation, mode, management access and password that NetAppServer
            // fills, leaving its other fields as the host would set them.
            objServer.Opration_Name = strOperation;
            objServer.NetAppConfigMode = eMode;
            objServer.bIsManagementAccess = bManagementAccess;
            objServer.vsAdminPass = strPassword;
            // Each run uses a new parser and ErrorDetail. The outcome is read back through
            // GetErrorDetail once StartAudit has returned.
            LinuxParser objParser = new LinuxParser(objServer, new ErrorDetail());
            objParser.StartAudit();
            return objParser.GetErrorDetail();
        }

        private static string ResultLog(string strAddress)
        {
            return File.ReadAllText(Path.Combine(Path.GetTempPath(), "agent-tests", strAddress, "Result.log"));
        }

        [Fact]
        public void ValidateAutomaticCreatesTheLogVolumeAndAnEnabledAuditConfiguration()
        {
            // Only c$ exists and there is no audit element. Automatic mode must create the log
            // folder, add the auditlog volume on aggr1, and write an enabled audit entry pointing
            // at it.
            TestFiles.Filer("127.0.0.31", "NetApp Release 9.3: Mon Jan 1 2018", Volumes);
            Directory.CreateDirectory("/127.0.0.31/c$");
            FileServerInfo objServer;
            ErrorDetail objError = Run("127.0.0.31", "ValidateAndEnableAudit", Enum_Config_Mode.Automatic, true, "secret", out objServer);

            Assert.True(objError.bIsSuccess, objError.strErrorMessage);
            // The junction /auditlog becomes the share path c$\auditlog, with a backslash.
            Assert.Equal("c$\\auditlog", objServer.LogVolumeName);
            Assert.True(Directory.Exists("/127.0.0.31/c$/auditlog"));
            string strFiler = File.ReadAllText("/127.0.0.31/ontap.xml");
            Assert.Contains("<volume name=\"auditlog\" junction-path=\"/auditlog\" aggregate=\"aggr1\"", strFiler);
            Assert.Contains("<audit destination=\"/auditlog\" enabled=\"true\" />", strFiler);
        }

        [Fact]
        public void ValidateManualSettAcceptsOnlyAnEnabledAuditOfTheNamedVolume()
        {
            TestFiles.Filer("127.0.0.32", "NetApp Release 9.3: Mon Jan 1 2018", Volumes + "<audit destination=\"/auditlog\" enabled=\"true\"/>");
            Directory.CreateDirectory("/127.0.0.32/c$/auditlog");
            FileServerInfo objServer;
            Assert.True(Run("127.0.0.32", "ValidateAndEnableAudit", Enum_Config_Mode.ManualSett, true, "secret", out objServer).bIsSuccess);

            // Pointing the destination at /otherlog while LogVolumeName still names auditlog must
            // fail, and the message must name both.
            File.WriteAllText("/127.0.0.32/ontap.xml", File.ReadAllText("/127.0.0.32/ontap.xml").Replace("/auditlog", "/otherlog"));
            Assert.False(Run("127.0.0.32", "ValidateAndEnableAudit", Enum_Config_Mode.ManualSett, true, "secret", out objServer).bIsSuccess);
            Assert.Equal("Failed : Audit logs are written to /otherlog, not to the volume auditlog", ResultLog("127.0.0.32"));

            // Restores the destination but disables auditing, so only the enabled flag can cause
            // the failure.
            File.WriteAllText("/127.0.0.32/ontap.xml", File.ReadAllText("/127.0.0.32/ontap.xml").Replace("enabled=\"true\"", "enabled=\"false\"").Replace("/otherlog", "/auditlog"));
            Assert.False(Run("127.0.0.32", "ValidateAndEnableAudit", Enum_Config_Mode.ManualSett, true, "secret", out objServer).bIsSuccess);
            Assert.Equal("Failed : Auditing is not enabled on the NetApp file server", ResultLog("127.0.0.32"));
        }

        [Fact]
        public void AutomaticRefusesAMissingAggregateAndAutoDetectAFilerWithoutAuditing()
        {
            // Only aggr2 exists while the server asks for aggr1. Automatic must refuse before
            // creating anything, as the folder check below confirms.
            TestFiles.Filer("127.0.0.33", "NetApp Release 9.3: Mon Jan 1 2018", "<aggregate name=\"aggr2\"/>");
            Directory.CreateDirectory("/127.0.0.33/c$");
            FileServerInfo objServer;
            Assert.False(Run("127.0.0.33", "ValidateAndEnableAudit", Enum_Config_Mode.Automatic, true, "secret", out objServer).bIsSuccess);
            Assert.Equal("Failed : Aggregate \"aggr1\" does not exist", ResultLog("127.0.0.33"));
            Assert.False(Directory.Exists("/127.0.0.33/c$/auditlog"));

            // AutoDetect on a filer with no audit element fails rather than creating one.
            Assert.False(Run("127.0.0.33", "ValidateAndEnableAudit", Enum_Config_Mode.AutoDetect, true, "secret", out objServer).bIsSuccess);
            Assert.Equal("Failed : Auditing is not configured on the NetApp file server", ResultLog("127.0.0.33"));
        }

        [Fact]
        public void DetectPathFindsTheLogVolumeOfTheAuditConfiguration()
        {
            // A nested destination checks that DetectPath maps every slash, giving c$\logs\netapp.
            TestFiles.Filer("127.0.0.34", "NetApp Release 9.3: Mon Jan 1 2018", Volumes + "<audit destination=\"/logs/netapp\" enabled=\"true\"/>");
            Directory.CreateDirectory("/127.0.0.34/c$/logs/netapp");
            FileServerInfo objServer;
            ErrorDetail objError = Run("127.0.0.34", "DetectPath", Enum_Config_Mode.ManualSett, true, "secret", out objServer);

            Assert.True(objError.bIsSuccess, objError.strErrorMessage);
            Assert.Equal("c$\\logs\\netapp", objServer.LogVolumeName);
        }

        [Fact]
        public void WrongPasswordAndMissingFilerGiveTheValidationMessages()
        {
            TestFiles.Filer("127.0.0.35", "NetApp Release 9.3: Mon Jan 1 2018", Volumes);
            // The second address gets an empty root with no ontap.xml.
            TestFiles.NewFolder("/127.0.0.36");
            FileServerInfo objServer;

            // Without management access, a wrong password in Automatic mode gives the credentials
            // message.
            Run("127.0.0.35", "ValidateAndEnableAudit", Enum_Config_Mode.Automatic, false, "wrong", out objServer);
            Assert.Equal("Failed : Please verify the credentials. The user should have vsadmin role with an unlocked account", ResultLog("127.0.0.35"));

            // A root without ontap.xml gives the invalid-filer message in Automatic mode.
            Run("127.0.0.36", "ValidateAndEnableAudit", Enum_Config_Mode.Automatic, false, "secret", out objServer);
            Assert.Equal("Failed : Please provide valid NetApp file server", ResultLog("127.0.0.36"));

            Run("127.0.0.36", "ValidateAndEnableAudit", Enum_Config_Mode.ManualSett, false, "secret", out objServer);
            // In ManualSett mode, only the ending of the message is checked.
            Assert.EndsWith("NetApp file server or Volume is not accessible", ResultLog("127.0.0.36"));

            // StartAudit itself, with management access and a wrong password, reports an
            // authorization failure instead of the validation messages.
            Run("127.0.0.35", "StartAudit", Enum_Config_Mode.ManualSett, true, "wrong", out objServer);
            Assert.Equal("Failed : Authorization failed: wrong user name or password", ResultLog("127.0.0.35"));
        }
    }
}
