using System.Net;
using ActiveProtect.Common;
using ActiveProtect.Common.Webservice;
using ActiveProtect.VirusTotal.AlnetorInterface;
using Xunit;

namespace Security.Tests
{
    [Collection("AppData")]
    public class VirusTotalCheckTests : IClassFixture<ScanServiceFixture>
    {
        private readonly ScanServiceFixture _service;

        public VirusTotalCheckTests(ScanServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void FilesComeBackByTheServicesVerdictAndAnUploadIsAccepted()
        {
            var check = new VirusTotalCheck("1.0", false);
            var bad = TestFolders.NewFile("listed-bad.exe", "bad content");
            var good = TestFolders.NewFile("listed-good.exe", "good content");
            var unknown = TestFolders.NewFile("unknown.exe", "never seen content");
            _service.List("bad.txt", bad);
            _service.List("good.txt", good);

            var infected = check.CheckFile(bad);
            Assert.Equal(WebserviceResultStatus.Infected, infected.status);
            Assert.Contains("/report/", infected.url);
            Assert.Equal(WebserviceResultStatus.Clean, check.CheckFile(good).status);
            // A hash on neither list comes back Probablyclean, not Clean.
            Assert.Equal(WebserviceResultStatus.Probablyclean, check.CheckFile(unknown).status);

            Assert.Equal(HttpStatusCode.OK, check.UploadFile(unknown));
            // The same file reads Clean after the upload, so the upload changes the verdict the
            // service gives for that hash.
            Assert.Equal(WebserviceResultStatus.Clean, check.CheckFile(unknown).status);
        }

        [Fact]
        public void WithNoServiceListeningTheResultIsUnavailable()
        {
            var url = Configuration.ObrotiaActiveProtectScanUrl;
            // Nothing is expected to listen on loopback port 9, so the request fails and the check
            // reports Unavailable rather than throwing.
            Configuration.ObrotiaActiveProtectScanUrl = "http://127.0.0.1:9/api.php?method=activeProtectScanFileByHash&hashfile=";
            try
            {
                var result = new VirusTotalCheck("1.0", false).CheckFile(TestFolders.NewFile("offline.exe"));
                Assert.Equal(WebserviceResultStatus.Unavailable, result.status);
            }
            finally
            {
                // Restoring the URL in finally keeps the fixture's address for the class's other
                // test even when the assertion fails.
                Configuration.ObrotiaActiveProtectScanUrl = url;
            }
        }
    }
}
