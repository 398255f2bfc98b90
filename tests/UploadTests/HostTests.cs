/*
 * Starts the real host through HostRun in a temp folder and talks to it over TCP through
 * HostClient, asserting the packets it answers with. Those packets cover the settings and server
 * list, the current task list, the next free folder name, and a new task broadcast to every
 * connected client. One test also checks the start itself: the FTP password is written back
 * encrypted, and a dated log is created.
 */
extern alias client;
extern alias host;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using MyPacket;
using Xunit;
using static UploadTests.Temp;

namespace UploadTests
{
    /// <summary>The host's start and its answers to a client.</summary>
    public class HostTests
    {
        /// <summary>
        /// IsEncrypt=0 marks the password as plain, and the host encrypts it on start.
        /// </summary>
        private const string PlainFtp = "[tw]\nServerIP=127.0.0.1\nUserName=upload\nPassword=secret\nIsEncrypt=0\n";

        [Fact]
        public void StartReadsSettingsEncryptsThePasswordListensAndLogs()
        {
            using (HostRun host = HostRun.Create("TW", PlainFtp))
            {
                host.Start();
                Wait.Until(() => File.ReadAllText(Path.Combine(host.Dir, "FTPList.ini")).Contains("IsEncrypt=1"), 10, "the password is written back");
                string ini = File.ReadAllText(Path.Combine(host.Dir, "FTPList.ini"));
                // Substring(9) skips the nine characters of "Password=".
                string stored = ini.Split('\n').Single(l => l.StartsWith("Password=")).Substring(9).Trim();
                Type security = typeof(host::UploadHost.Log).Assembly.GetType("MySecurity.Security");
                // Decrypting the stored value with the host's own Security class must give back
                // the password written above.
                Assert.Equal("secret", security.GetMethod("Decrypt").Invoke(Activator.CreateInstance(security), new object[] { stored }));
                Assert.Contains("ServerIP=127.0.0.1", ini);

                // The log sits in a year folder, then an MM-dd folder, named UploadHost.log.
                string log = Path.Combine(host.Dir, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM-dd"), "UploadHost.log");
                Wait.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Start!!!"), 10, "the log is written");
            }
        }

        [Fact]
        public void SettingsRequestGetsRootsDestinationsAndServers()
        {
            using (HostRun host = HostRun.Create("TW,JP"))
            {
                host.Start();
                // A client that asks and goes without reading the answer resets its connection.
                using (Socket gone = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    gone.Connect(HostRun.Address, host.Port);
                    gone.Send(client::MyTransmission.Transmission.SerializeObject(new RequestSetting_Packet()));
                    // The pause lets the host meet the reset before the real client connects,
                    // which must still be served.
                    Thread.Sleep(300);
                }
                using (HostClient client = host.Connect())
                {
                    // The request arrives in two pieces, as TCP may hand it over.
                    byte[] request = client::MyTransmission.Transmission.SerializeObject(new RequestSetting_Packet());
                    client.Socket.Send(request, 0, 20, SocketFlags.None);
                    Thread.Sleep(300);
                    client.Socket.Send(request, 20, request.Length - 20, SocketFlags.None);
                    // The answer is the settings packet followed by one packet per server, Main
                    // then Test.
                    ReturnInitailData_Packet data = client.Next<ReturnInitailData_Packet>();
                    Assert.Equal(host.Dir + "/ClientRoot", data.ClientRootDir);
                    Assert.Equal(host.Dir + "/ServerRoot", data.ServerRootDir);
                    Assert.Equal(new[] { "TW", "JP" }, data.DestList);
                    ReturnServerList_Packet main = client.Next<ReturnServerList_Packet>();
                    ReturnServerList_Packet test = client.Next<ReturnServerList_Packet>();
                    Assert.Equal(new[] { "Main", host.Dir + "/Main/Binary", host.Dir + "/Main/Resource" },
                        new[] { main.LocalServerName, main.BinaryPath, main.ResourcePath });
                    Assert.Equal("Test", test.LocalServerName);
                }
            }
        }

        [Fact]
        public void CurrentTasksRequestListsTasksContentsThenFinish()
        {
            using (HostRun host = HostRun.Create())
            {
                host.Start();
                Guid id;
                using (HostClient sender = host.Connect())
                    id = sender.SendTask("XX", Row(ContentType.EM_OTHER, host.Dir + @"\nothing", host.Dir + @"\0315_nothing"));
                using (HostClient client = host.Connect())
                {
                    // The answer lists each task, then its contents, and ends with FinishAddNodes.
                    client.Send(new RequestCurrentTasks_Packet());
                    Assert.Equal(id, client.Next<AddTask_Packet>().Task.ID);
                    AddContent_Packet content = client.Next<AddContent_Packet>();
                    Assert.Equal(id, content.content.ParentID);
                    Assert.Equal(host.Dir + @"\nothing", content.content.Source);
                    client.Next<FinishAddNodes_Packet>();
                }
            }
        }

        [Fact]
        public void FolderCheckAnswersTheNextFreeNumber()
        {
            using (HostRun host = HostRun.Create())
            {
                host.Start();
                string version = Path.Combine(host.Dir, "ServerRoot", "_TW", "1.2.3");
                // With "(bi)" and "(bi)-1" both taken, the first free name is "(bi)-2".
                Directory.CreateDirectory(Path.Combine(version, "1214_1.2.3.4567(bi)"));
                Directory.CreateDirectory(Path.Combine(version, "1214_1.2.3.4567(bi)-1"));
                using (HostClient client = host.Connect())
                {
                    CheckUploadFolder_Packet check = new CheckUploadFolder_Packet();
                    check.FolderPath = host.Dir + @"/ServerRoot\_TW\1.2.3\1214_1.2.3.4567(bi)";
                    client.Send(check);
                    Assert.Equal("1214_1.2.3.4567(bi)-2", client.Next<ReturnCorrectFolderName_Packet>().FolderName);

                    // A folder named like the folder it is in.
                    Directory.CreateDirectory(Path.Combine(version, "1.2.3"));
                    Directory.CreateDirectory(Path.Combine(version, "1.2.3-1"));
                    check.FolderPath = host.Dir + @"/ServerRoot\_TW\1.2.3\1.2.3";
                    client.Send(check);
                    Assert.Equal("1.2.3-2", client.Next<ReturnCorrectFolderName_Packet>().FolderName);
                }
            }
        }

        [Fact]
        public void NewTaskIsBroadcastToEveryClient()
        {
            using (HostRun host = HostRun.Create())
            {
                host.Start();
                using (HostClient watcher = host.Connect())
                using (HostClient sender = host.Connect())
                {
                    // Reading the watcher's settings answer up to the Test server confirms the
                    // host is serving the watcher before the task is sent.
                    watcher.Send(new RequestSetting_Packet());
                    watcher.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
                    Guid id = sender.SendTask("XX",
                        Row(ContentType.EM_BINARY, host.Dir + @"\nothing", host.Dir + @"\Binary"),
                        Row(ContentType.EM_WDB, host.Dir + @"\wdb", host.Dir + @"\Resource\wdb"));
                    AddTask_Packet task = watcher.Next<AddTask_Packet>(p => p.Task.ID == id);
                    Assert.Equal("XX", task.Task.Country);
                    // The task holds the two rows as sent, Binary and WDB.
                    Assert.Equal(2, task.Task.ContentList.Count);
                    // The WDB row is regrouped into a Resource content whose Dest is the Resource
                    // folder with a trailing backslash, holding one sub-item.
                    Content resource = watcher.Next<AddContent_Packet>(p => p.content.Type == ContentType.EM_RESOURCE).content;
                    Assert.Equal(host.Dir + @"\Resource\", resource.Dest);
                    Assert.Single(resource.SubList);
                    watcher.Next<FinishAddNodes_Packet>();
                }
            }
        }
    }
}
