/*
 * Tests WebCall.MusicService against a local HttpListener that answers a single request with a
 * chosen status and body. CallMusic finds a free port, starts the listener, points the shared
 * static web endpoint at it, makes the call, and returns the result along with the path the server
 * saw.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MineVia;
using MMLibW;
using Xunit;

namespace MMDiagnostics.Tests
{
    public class WebCallTests
    {
        // Points the web endpoint at a local listener that answers one request with status and body.
        private static bool CallMusic(string function, int status, string body, out string path)
        {
            int port;
            // Binding to port 0 makes the system choose a free port, which is then released for
            // the HttpListener.
            using (TcpListener probe = new TcpListener(IPAddress.Loopback, 0))
            {
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The server runs on another thread because GetContext blocks until the call under
            // test arrives.
            Task<string> served = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
                return context.Request.Url.AbsolutePath;
            });
            // This static setting is process-wide, so each call overwrites the endpoint used by
            // every WebCall.
            MMLibW.Constants.webEndpoint = "http://127.0.0.1:" + port;

            WebServiceMusicReturnModel model = new WebServiceMusicReturnModel();
            bool result = new WebCall().MusicService(function, ref model);
            // Waiting here ensures the request was served before its path is returned.
            path = served.Result;
            return result;
        }

        [Fact]
        public void MusicServiceCallsTheMusicPathAndReadsTheAnswer()
        {
            Assert.True(CallMusic("Playlist", 200, "{}", out string path));
            // The function name is appended after a fixed Music segment.
            Assert.Equal("/Music/Playlist", path);
        }

        [Fact]
        public void MusicServiceFailsOnErrorStatusAndOnEmptyBody()
        {
            Assert.False(CallMusic("Playlist", 500, "{}", out _));
            Assert.False(CallMusic("Playlist", 200, "", out _));
        }
    }
}
