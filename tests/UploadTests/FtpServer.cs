using System;
using System.Diagnostics;
using System.IO;

namespace UploadTests
{
    /// <summary>A real FTP server on loopback: Debian's python3-pyftpdlib, as ./run.sh host starts it.</summary>
    public sealed class FtpServer : IDisposable
    {
        public readonly string Root = Temp.NewDir();
        public readonly int Port = Temp.FreePort();
        private readonly Process process;

        public FtpServer(bool writable = true)
        {
            // Without the -w flag the account gets no write permission.
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} {1} -d \"{2}\" -u upload -P secret", Port, writable ? "-w" : "", Root));
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            process = Process.Start(info);
            // Reading both redirected streams asynchronously keeps the pipes drained, so the child
            // process cannot stall on a full pipe.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            Wait.Until(() => Temp.Listens(Port), 20, "the FTP server listens");
        }

        /// <summary>The FTPList.ini section for this server, with a plain password.</summary>
        public string Section(string name)
        {
            return string.Format("[{0}]\nServerIP=127.0.0.1\nUserName=upload\nPassword=secret\nDirectory=/\nFTPPort={1}\nIsPassive=1\nIsEncrypt=0\n", name, Port);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
        }
    }
}
