/*
 * Starts the python3 serve script from stubs/tsa on a free loopback port with its own temporary
 * folder, and Dispose stops it. xUnit shares one instance across each test class through
 * IClassFixture. The constructor waits until the CA certificate can be downloaded, so no test
 * sends to a server that is still starting. Serial reads the server's serial file to count signed
 * replies, and Revoke runs the revoke script against the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TimeStampClient.Tests
{
    /// <summary>
    /// Runs stubs/tsa/serve on a free port in a temporary folder for the length of a test class.
    /// </summary>
    public class TsaStub : IDisposable
    {
        public static readonly string StubDir = FindStubDir();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tsa-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process _process;

        public TsaStub() : this(null, null) { }

        internal TsaStub(string user, string password)
        {
            // Binding to port 0 lets the system pick a free port, which is released at once so the
            // server can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(StubDir, "serve") + "\" " + Port + " \"" + Dir + "\"")
            {
                UseShellExecute = false
            };
            if (user != null)
            {
                // Credentials reach the server as environment variables, and only when a user is
                // given.
                start.EnvironmentVariables["TSA_USER"] = user;
                start.EnvironmentVariables["TSA_PASSWORD"] = password;
            }
            _process = Process.Start(start);
            // Polls every 100 ms for up to 300 tries, about 30 seconds, until /ca.crt downloads.
            for (var i = 0; i < 300 && CaCertificate() == null; i++)
                Thread.Sleep(100);
            if (CaCertificate() == null)
                throw new Exception("the stand-in TSA did not start");
        }

        public string Url { get { return "http://127.0.0.1:" + Port + "/tsa"; } }

        /// <summary>How many replies the stub has signed, read from the serial file that openssl keeps.</summary>
        public int Serial { get { return Convert.ToInt32(File.ReadAllText(Path.Combine(Dir, "tsaserial")).Trim(), 16); } }

        public byte[] CaCertificate()
        {
            try
            {
                using (var web = new WebClient())
                    return web.DownloadData("http://127.0.0.1:" + Port + "/ca.crt");
            }
            catch (WebException)
            {
                // Any WebException, including a refused connection while the server is still
                // starting, reads as null.
                return null;
            }
        }

        public void Revoke()
        {
            using (var p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(StubDir, "revoke") + "\" \"" + Dir + "\"") { UseShellExecute = false }))
                p.WaitForExit();
        }

        public void Dispose()
        {
            // Errors are ignored, so a server that has already exited does not fail disposal.
            try { _process.Kill(); _process.WaitForExit(); } catch { }
            try { Directory.Delete(Dir, true); } catch { }
        }

        private static string FindStubDir()
        {
            // Walks up from the test binaries' folder to the first ancestor that contains
            // stubs/tsa/serve.
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs", "tsa", "serve")))
                    return Path.Combine(d.FullName, "stubs", "tsa");
            throw new Exception("stubs/tsa not found");
        }
    }
}
