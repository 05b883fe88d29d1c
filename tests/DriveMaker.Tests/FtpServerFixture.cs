using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DriveMaker.Tests
{
    /// <summary>
    /// The local FTP server (pyftpdlib on 127.0.0.1:2121, user drive/drivepass): started here with a
    /// temporary folder when nothing listens on the port yet, stopped again at the end.
    /// </summary>
    public class FtpServerFixture : IDisposable
    {
        public const int Port = 2121;
        // The FTPS server (explicit TLS, same user) that stubs/servers.sh starts, with a certificate
        // for 127.0.0.1 that it makes trusted for Mono; nothing here starts it.
        public const int FtpsPort = 2990;
        private readonly Process process;
        private readonly string folder;

        public FtpServerFixture()
        {
            if (IsListening(Port))
                return;
            folder = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -d " + folder + " -u drive -P drivepass")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            for (int i = 0; i < 100 && !IsListening(Port); i++)
                Thread.Sleep(100);
        }

        public static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (process == null)
                return;
            try { process.Kill(); process.WaitForExit(5000); } catch { }
            try { Directory.Delete(folder, true); } catch { }
        }
    }

    [CollectionDefinition("ftp")]
    public class FtpCollection : ICollectionFixture<FtpServerFixture>
    {
    }
}
