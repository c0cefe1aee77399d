/*
 * Tests the version checker against a one-shot local HTTP server. CheckServed picks a free port,
 * serves one response with the given status and body, and returns what CheckForUpdates read from
 * it. The facts cover a complete document, a failed or empty download yielding null, and the
 * exceptions expected for a missing element or an unparsable version.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace TalraTor
{
    public class RemoteVersionCheckerTests
    {
        private const string Elements = "<msguptodate>Up to date</msguptodate><msgnewversion>New version</msgnewversion>";
        /// <summary>
        /// Wrapping Elements lets a test leave out latestversion and latestversionurl.
        /// </summary>
        private const string Document = "<version>" + Elements + "<latestversion>1.2.3</latestversion><latestversionurl>http://host/get</latestversionurl></version>";

        // Serves one response from an HttpListener on 127.0.0.1 and checks it.
        private static RemoteVersionChecker.VersionInfo CheckServed(int status, string body)
        {
            // Port 0 makes the OS assign a free port, which is released at once so HttpListener
            // can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Answers exactly one request in the background while the synchronous check runs on
            // this thread.
            var served = Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            });
            try
            {
                return RemoteVersionChecker.CheckForUpdates(url + "version.xml", null);
            }
            finally
            {
                // Waiting in finally lets the serving task finish even when the check throws.
                served.Wait();
            }
        }

        [Fact]
        public void ReadsAllFourValues()
        {
            var info = CheckServed(200, Document);
            Assert.Equal("Up to date", info.MsgUptodate);
            Assert.Equal("New version", info.MsgNewVersion);
            Assert.Equal(new Version(1, 2, 3), info.LatestVersion);
            Assert.Equal("http://host/get", info.LatestVersionUrl);
        }

        [Fact]
        public void ReturnsNullWhenDownloadFailsOrIsEmpty()
        {
            Assert.Null(CheckServed(404, Document));
            Assert.Null(CheckServed(200, ""));
        }

        [Fact]
        public void ThrowsOnMissingElementOrBadVersion()
        {
            Assert.Throws<NullReferenceException>(() => CheckServed(200, "<version>" + Elements + "</version>"));
            // "1.x" has a non-numeric component, so Version parsing fails.
            Assert.Throws<FormatException>(() => CheckServed(200, Document.Replace("1.2.3", "1.x")));
        }
    }
}
