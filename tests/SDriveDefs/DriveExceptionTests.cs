/*
 * Checks how DriveException derives its ErrorCode, Status and StatusCode from an explicit code, a
 * bare message or a WebException, including one taken from a real HTTP 429 response. Also checks
 * that CompanyInfo raises PropertyChanged only when a value really changes, and raises it from
 * Clear only for values that were not empty.
 */
using System.Net;
using Sage.PL.SDrive.Defs;
using Xunit;

namespace Enterprise.Tests.SDriveDefs
{
    public class DriveExceptionTests
    {
        [Fact]
        public void ErrorCode_PrefersExplicitCode_ThenStatusThenHttpStatus()
        {
            // An explicit code wins. A message alone gives "0". A WebException gives the numeric
            // value of its Status, and ConnectFailure is 2.
            Assert.Equal("X1", new DriveException("m", "X1").ErrorCode);
            Assert.Equal("0", new DriveException("m").ErrorCode);
            Assert.Equal("2", new DriveException(new WebException("m", WebExceptionStatus.ConnectFailure)).ErrorCode);
        }

        [Fact]
        public void WebException_FromHttp429_KeepsStatusAndHttpStatus()
        {
            string url = $"http://127.0.0.1:{TestServer.FreePort()}/";
            using (TestServer.AnswerOnce(url, 429))
            {
                // An HTTP error response makes GetResponse throw a WebException with status
                // ProtocolError.
                var ex = Assert.Throws<WebException>(() => WebRequest.Create(url).GetResponse().Dispose());
                var drive = new DriveException(ex);
                Assert.Equal(WebExceptionStatus.ProtocolError, drive.Status);
                Assert.Equal((HttpStatusCode)429, drive.StatusCode);
                // ErrorCode holds the numeric ProtocolError status, not the HTTP code 429, which
                // is kept separately in StatusCode.
                Assert.Equal(((int)WebExceptionStatus.ProtocolError).ToString(), drive.ErrorCode);
            }
        }
    }

    public class CompanyInfoTests
    {
        [Fact]
        public void PropertyChanged_OnlyOnRealChange_AndClearNotifiesNonEmptyValues()
        {
            var info = new CompanyInfo("123", null);
            Assert.Equal("123", info.NIP);
            var raised = new System.Collections.Generic.List<string>();
            info.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Assigning the same value raises no event.
            info.NIP = "123";
            Assert.Empty(raised);
            info.Name = "Firma";
            Assert.Equal(new[] { "Name" }, raised);
            raised.Clear();
            info.Clear();
            // Clear notifies Name and then NIP, one event for each value that was set.
            Assert.Equal(new[] { "Name", "NIP" }, raised);
            raised.Clear();
            // A second Clear finds both values empty and raises nothing.
            info.Clear();
            Assert.Empty(raised);
        }
    }
}
