/*
 * Tests the client's transmission code without the window. HostPeer makes a TCP pair on loopback,
 * installs the client end as the client's static socket, clears the statics the receive loop
 * fills, and runs HostClient.Sender.Client_Receive on a background thread. A test writes
 * serialized packets on the accepted end and waits for the statics to change. Dispose stops the
 * loop and resets those statics, so later tests and the window fixture start clean.
 */
extern alias client;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MyPacket;
using Xunit;
using ClientTransmission = client::MyTransmission.Transmission;
using NewTask = client::UploadFiles.NewTask;

namespace UploadTests
{
    /// <summary>
    /// The client's connection against a peer on loopback that stands for the host: the client's
    /// own receive loop reads what the peer sends.
    /// </summary>
    public sealed class HostPeer : IDisposable
    {
        public readonly Socket Socket;
        private readonly Thread receive;

        public HostPeer()
        {
            // Port 0 takes any free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            Socket = listener.AcceptSocket();
            // The listener is stopped after its one accept. The accepted socket stays open.
            listener.Stop();
            ClientTransmission.socketClient = client;
            ClientTransmission.NewTask = null;
            ClientTransmission.ResContent = null;
            NewTask.ServerData = null;
            // Started only after the statics are cleared, so the loop cannot act on values left by
            // earlier tests.
            receive = new Thread(HostClient.Sender.Client_Receive);
            receive.IsBackground = true;
            receive.Start();
        }

        public static ReturnServerList_Packet Server(string name)
        {
            ReturnServerList_Packet packet = new ReturnServerList_Packet();
            packet.LocalServerName = name;
            packet.BinaryPath = "/" + name + "/Binary";
            packet.ResourcePath = "/" + name + "/Resource";
            return packet;
        }

        public static bool Listed(string name)
        {
            // Copies the list with ToArray before searching it, since the receive thread may still
            // be adding to it.
            return NewTask.ServerData != null && NewTask.ServerData.ToArray().Any(d => d.DataName == name);
        }

        public void Dispose()
        {
            // Abort ends the blocking receive. Join waits for it, so the loop never sees the
            // statics reset below.
            receive.Abort();
            receive.Join();
            Socket.Close();
            ClientTransmission.socketClient = null;
            ClientTransmission.NewTask = null;
            ClientTransmission.ClientRootDir = ClientTransmission.ServerRootDir = null;
            ClientTransmission.DestNameList = null;
            NewTask.ServerData = null;
        }
    }

    public class ClientTransmissionTests
    {
        [Fact]
        public void PacketsSplitOrJoinedOnTheWayAreReadWhole()
        {
            using (HostPeer peer = new HostPeer())
            {
                ReturnInitailData_Packet settings = new ReturnInitailData_Packet();
                settings.ClientRootDir = "/ClientRoot";
                settings.ServerRootDir = "/ServerRoot";
                settings.DestList = new[] { "TW" };
                byte[] first = ClientTransmission.SerializeObject(settings);
                byte[] second = ClientTransmission.SerializeObject(HostPeer.Server("Main"));
                // The first packet is split after 20 bytes. The rest then arrives in one send
                // joined to a second packet, so the reader must both rejoin one packet and
                // separate two.
                peer.Socket.Send(first, 0, 20, SocketFlags.None);
                Thread.Sleep(300);
                peer.Socket.Send(first.Skip(20).Concat(second).ToArray());
                Wait.Until(() => ClientTransmission.ClientRootDir == "/ClientRoot" && HostPeer.Listed("Main"), 10, "the settings and the server arrive");
            }
        }

        [Fact]
        public void ServersThatAnswerTheSettingsRequestAtOnceStayListed()
        {
            using (HostPeer peer = new HostPeer())
            {
                Thread answer = new Thread(() =>
                {
                    // Reads the client's request off the socket before replying, so the server
                    // packet comes right on the heels of the request.
                    ClientTransmission.DeserializeObject(new NetworkStream(peer.Socket));
                    peer.Socket.Send(ClientTransmission.SerializeObject(HostPeer.Server("Main")));
                });
                answer.Start();
                HostClient.Sender.RequestSetting();
                answer.Join();
                Thread.Sleep(300);
                // After the pause, the server must still be listed, so handling that follows the
                // request must not have cleared it.
                Assert.True(HostPeer.Listed("Main"));
            }
        }

        [Fact]
        public void ATaskThatCannotBeSentAfterTheHostLeftIsKept()
        {
            using (HostPeer peer = new HostPeer())
            {
                peer.Socket.Close();
                // Closing the peer's end makes the client's socket report itself no longer
                // connected.
                Wait.Until(() => !ClientTransmission.socketClient.Connected, 10, "the client closes its end");
                Assert.ThrowsAny<Exception>(() => HostClient.Sender.AddNewContent(ContentType.EM_OTHER, "/Tools", "/0101_Tools"));
                Assert.ThrowsAny<Exception>(() => HostClient.Sender.SendNewTask("TW", "0101_Tools"));
                // Both calls fail, yet the content row added before the failure stays in the task,
                // as one entry.
                Assert.Single(ClientTransmission.NewTask.ContentList);
            }
        }
    }
}
