extern alias client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MyPacket;
using Xunit;
using ClientTransmission = client::MyTransmission.Transmission;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("UploadTests.ClientLast", "UploadTests")]

namespace UploadTests
{
    /// <summary>
    /// The host started as ./run.sh starts it (mono UploadHost.exe, the stand-ins from the
    /// environment test.sh sets), in a folder of its own, without an X display.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        public readonly string Dir;
        public readonly int Port;
        private Process process;

        public HostRun(string dir, int port)
        {
            Dir = dir;
            Port = port;
        }

        /// <summary>A folder with Host.ini for this port and FTPList.ini, and the roots it names.</summary>
        public static HostRun Create(string ftpList = "TW", string ftpIni = "")
        {
            string dir = Temp.NewDir();
            int port = Temp.FreePort();
            foreach (string sub in new[] { "ClientRoot", "ServerRoot", "SQL", "Backup" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            File.WriteAllText(Path.Combine(dir, "Host.ini"), string.Format(
                "[BOOT]\nPort={0}\nClientRoot={1}/ClientRoot\nServerRoot={1}/ServerRoot\nFTPList={2}\n" +
                "ServerList=Main,Test\nDBServer={1}/SQL\nDBPath={1}/Backup\n\n" +
                "[Main]\nBinaryPath={1}/Main/Binary\nResource={1}/Main/Resource\n\n" +
                "[Test]\nBinaryPath={1}/Test/Binary\nResource={1}/Test/Resource\n", port, dir, ftpList));
            File.WriteAllText(Path.Combine(dir, "FTPList.ini"), ftpIni);
            return new HostRun(dir, port);
        }

        public static string ExePath
        {
            // The build folder, not the shadow copy that the test runner loads this assembly from.
            get { return Path.Combine(Path.GetDirectoryName(new Uri(typeof(HostRun).Assembly.CodeBase).LocalPath), "UploadHost.exe"); }
        }

        public static IPAddress Address
        {
            // The address the host binds to: the first IPv4 address of this machine's name.
            get { return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork); }
        }

        public string Output { get; private set; } = "";

        public void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + ExePath + "\"");
            info.WorkingDirectory = Dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables.Remove("DISPLAY");
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (this) Output += e.Data + "\n"; };
            process.ErrorDataReceived += (s, e) => { lock (this) Output += e.Data + "\n"; };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Wait.Until(() => Temp.Listens(Port), 30, "the host listens on " + Port + "; it said: " + Output);
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process = null;
        }

        public HostClient Connect()
        {
            HostClient client = new HostClient(Address, Port);
            client.HostOutput = () => Output;
            return client;
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>
    /// A client's connection to the host: packets go out as the client's Transmission serializes
    /// them, and each packet that comes back is read as the client reads it.
    /// </summary>
    public sealed class HostClient : IDisposable
    {
        // One sender for the whole run, as the client has one: a Transmission that is collected
        // closes the static socket in its finalizer.
        public static readonly ClientTransmission Sender = new ClientTransmission("127.0.0.1", 1);
        public readonly Socket Socket;
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();
        public readonly List<object> Seen = new List<object>();
        public Func<string> HostOutput = () => "";

        public HostClient(IPAddress address, int port)
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket.Connect(address, port);
            Socket.NoDelay = true;
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        private void Read()
        {
            try
            {
                // Each packet is read whole from the connection, as the client reads it.
                NetworkStream stream = new NetworkStream(Socket);
                while (true)
                    Received.Add(ClientTransmission.DeserializeObject(stream));
            }
            catch (Exception)
            {
            }
        }

        public void Send(object packet)
        {
            Socket.Send(ClientTransmission.SerializeObject(packet));
            Thread.Sleep(30);
        }

        /// <summary>Sends a task the way the client's New Task dialog hands its rows over.</summary>
        public Guid SendTask(string country, params Tuple<ContentType, string, string>[] rows)
        {
            ClientTransmission.socketClient = Socket;
            ClientTransmission.NewTask = null;
            ClientTransmission.ResContent = null;
            foreach (Tuple<ContentType, string, string> row in rows)
                Sender.AddNewContent(row.Item1, row.Item2, row.Item3);
            Guid id = ClientTransmission.NewTask.ID;
            Sender.SendNewTask(country, "folder");
            return id;
        }

        /// <summary>The next packet that matches, waiting at most the given seconds.</summary>
        public T Next<T>(Func<T, bool> match = null, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            object packet;
            while (Received.TryTake(out packet, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                Seen.Add(packet);
                if (packet is T && (match == null || match((T)packet)))
                    return (T)packet;
            }
            throw new TimeoutException("no " + typeof(T).Name + " came; seen: " +
                string.Join(", ", Seen.GroupBy(p => p.ToString()).Select(g => g.Count() + " " + g.Key)) + "; the host said: " + HostOutput());
        }

        /// <summary>The next state the host broadcasts for the content, skipping repeats.</summary>
        public Content NextContent(Guid id, Func<Content, bool> match, int seconds = 30)
        {
            return (Content)Next<UpdateTaskView_Packet>(p => p.obj is Content && ((Content)p.obj).ID == id && match((Content)p.obj), seconds).obj;
        }

        public void Dispose()
        {
            Socket.Close();
        }
    }

    public static class Wait
    {
        public static void Until(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("waited in vain until " + what);
                Thread.Sleep(100);
            }
        }
    }

    public static class Temp
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "uploadtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Whether a socket listens on the port, read from /proc/net/tcp rather than by connecting:
        /// the host logs each connection after its reader may already have closed it.
        /// </summary>
        public static bool Listens(int port)
        {
            string local = ":" + port.ToString("X4") + " ";
            return File.ReadAllLines("/proc/net/tcp").Skip(1)
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Any(f => (f[1] + " ").EndsWith(local) && f[3] == "0A");
        }

        public static Tuple<ContentType, string, string> Row(ContentType type, string source, string dest)
        {
            return Tuple.Create(type, source, dest);
        }
    }
}
