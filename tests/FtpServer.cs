/*
 * Builds a temporary FTP root with two packages and a version file, picks a free loopback port,
 * starts pyftpdlib on it and returns from the constructor only once a TCP connection succeeds.
 * Dispose ends the server process; the root folder is left on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UpdateThread.Tests
{
    // The update server: pyftpdlib serving a folder of the test's own on a free loopback port to the user
    // "update" with the password "secret" (no anonymous login), holding Resourcepool/ETUP/Version.txt (2), 1.zip and 2.zip.
    sealed class FtpServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "update-ftp-" + Guid.NewGuid().ToString("N"));
        public readonly string Address;
        readonly Process process;

        public FtpServer()
        {
            string etup = Path.Combine(Root, "Resourcepool", "ETUP");
            ProgramFolder.Zip(Path.Combine(etup, "1.zip"), "Extract/a.txt", "v1", "Extract/sub/b.txt", "s1");
            ProgramFolder.Zip(Path.Combine(etup, "2.zip"), "Extract/a.txt", "v2");
            File.WriteAllText(Path.Combine(etup, "Version.txt"), "2");

            // Binding to port 0 lets the system choose a free port; the listener is stopped so
            // pyftpdlib can bind the same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "127.0.0.1:" + port;

            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -u update -P secret -d \"" + Root + "\"");
            info.UseShellExecute = false;
            // Standard error is drained asynchronously so the server's log output cannot fill the
            // pipe and stall it.
            info.RedirectStandardError = true;
            process = Process.Start(info);
            process.BeginErrorReadLine();
            // Polls up to 101 times, 100 ms apart, so about ten seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    if (i == 100)
                    {
                        // A constructor that throws is never disposed by the caller's using, so
                        // the process is ended here.
                        Dispose();
                        throw new TimeoutException("the FTP server did not start");
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            // Waits at most ten seconds for the killed server to exit.
            process.WaitForExit(10000);
            process.Close();
        }
    }
}
