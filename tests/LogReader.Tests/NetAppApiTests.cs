/*
 * Tests NetAppApi's version lookup against filers described for the NaServer stub, and the mapping
 * of release strings to NetAppVserion numbers.
 */
using Xunit;

namespace LogReader.Tests
{
    public class NetAppApiTests
    {
        [Fact]
        public void VersionIsReadFromTheFilerAndMissingOrRefusingFilersFail()
        {
            TestFiles.Filer("127.0.0.11", "NetApp Release 9.1P2: Tue Feb 28 05:27:18 UTC 2017", "");
            NetAppApi objApi = new NetAppApi();

            ErrorDetail objError = new ErrorDetail();
            string strVersion = objApi.GetNetAppVserion("127.0.0.11", "vsadmin", "secret", objError);
            Assert.True(objError.bIsSuccess);
            Assert.Equal("NetApp Release 9.1P2: Tue Feb 28 05:27:18 UTC 2017", strVersion);
            Assert.Equal((int)NetAppVserion.N9_1, objApi.NetAppVersionList(strVersion));

            ErrorDetail objMissing = new ErrorDetail();
            objApi.GetNetAppVserion("127.0.0.12", "vsadmin", "secret", objMissing);
            Assert.False(objMissing.bIsSuccess);
            Assert.Equal("Failed invoking API", objMissing.strErrorMessage);

            ErrorDetail objRefused = new ErrorDetail();
            objApi.GetNetAppVserion("127.0.0.11", "vsadmin", "wrong", objRefused);
            Assert.False(objRefused.bIsSuccess);
            Assert.StartsWith("Authorization failed", objRefused.strErrorMessage);
        }

        /// <summary>
        /// The patch level drops out, so 9.5P6 maps to N9_5, while 9.12.1 and 10.0 both map to
        /// NHigher.
        /// </summary>
        [Theory]
        [InlineData("NetApp Release 8.2.2P1 7-Mode: Mon Jan 1 2014", NetAppVserion.N8_2_2P1)]
        [InlineData("NetApp Release 8.3.1: Mon Jan 1 2015", NetAppVserion.N8_3_1)]
        [InlineData("NetApp Release 9.5P6: Mon Jan 1 2019", NetAppVserion.N9_5)]
        [InlineData("NetApp Release 9.12.1: Mon Jan 1 2023", NetAppVserion.NHigher)]
        [InlineData("NetApp Release 10.0: Mon Jan 1 2030", NetAppVserion.NHigher)]
        public void VersionListNumbersEachReleaseForm(string strVersion, NetAppVserion eExpected)
        {
            Assert.Equal((int)eExpected, new NetAppApi().NetAppVersionList(strVersion));
        }

        [Fact]
        public void VersionListIsZeroWhenNoReleaseIsNamed()
        {
            // Neither a string without "NetApp Release" nor release 7.3 maps to a listed version;
            // both give 0.
            Assert.Equal(0, new NetAppApi().NetAppVersionList("Data ONTAP"));
            Assert.Equal(0, new NetAppApi().NetAppVersionList("NetApp Release 7.3: old"));
        }
    }
}
