/*
 * Runs a TCP server that accepts client connections, reads serialized packet objects from each
 * connection, and dispatches them by type name to handlers. The constructor picks the host's first
 * IPv4 address and creates the listening socket. Server_Receive binds, listens and starts one
 * background ReceiveData thread per client. That thread registers the socket in the shared
 * SocketList under thisLock and passes each packet to ProcessPacket, which starts the matching
 * handler asynchronously. State is mostly static and shared by all instances. The configuration
 * fields must be set before a settings request arrives, and PacketBinder limits which types
 * deserialization accepts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Threading;
using MyPacket;

namespace MyTransmission
{
    public class Transmission
    {
        /// <summary>
        /// The static fields below are set by code outside this class and read by ReturnInitialData
        /// when a client asks for settings.
        /// </summary>
        public static string ClientRootDir;
        public static string ServerRootDir;
        public static string[] DestNameList;
        public static List<ReturnServerList_Packet> ServerList;
        /// <summary>
        /// Holds every client that has sent at least one packet; SendAll broadcasts to it, and it
        /// is only touched while holding thisLock.
        /// </summary>
        public static List<Socket> SocketList;
        public static Socket socketServer;
        public static NewTask_Packet NewTask;
        /// <summary>
        /// The local endpoint that Server_Receive binds to.
        /// </summary>
        public IPEndPoint ConnectedEP;
        /// <summary>
        /// Guards SocketList; constructing another instance replaces both this lock and the list.
        /// </summary>
        private static object thisLock;

        public Transmission(int LocalPort)
        {
            try
            {
                IPAddress localAddress = null;
                SocketList = new List<Socket>();
                thisLock = new object();
                // Takes the first IPv4 address of the host; if there is none, localAddress stays
                // null and the IPEndPoint constructor throws.
                foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (a.AddressFamily.Equals(AddressFamily.InterNetwork))
                    {
                        localAddress = a;
                        break;
                    }
                }

                ConnectedEP = new IPEndPoint(localAddress, LocalPort);
                socketServer = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// socketServer is static, so finalizing any instance closes the listener that all
        /// instances share.
        /// </summary>
        ~Transmission()
        {
            if (socketServer != null)
            {
                socketServer.Close();
            }
        }

        public void Send(Socket socket, byte[] bytesSend)
        {
            try
            {
                // A null socket is skipped without error.
                if (socket == null)
                {
                    return;
                }
                socket.Send(bytesSend, bytesSend.Length, SocketFlags.None);
                // Every send pauses 30 ms, so ReturnInitialData with three servers makes four
                // sends and takes at least 120 ms.
                Thread.Sleep(30);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SendAll(byte[] bytesSend)
        {
            try
            {

                // The lock is held for the whole broadcast, sleeps included: ten clients keep
                // ReceiveData threads waiting for at least 300 ms. A send that throws ends the
                // loop, and the remaining sockets get nothing.
                lock (thisLock)
                {
                    foreach (Socket d in SocketList)
                    {
                        if (d == null)
                        {
                            continue;
                        }
                        d.Send(bytesSend, bytesSend.Length, SocketFlags.None);
                        Thread.Sleep(30);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Server_Receive()
        {
            try
            {
                socketServer.Bind(ConnectedEP);
                // Up to 50 pending connections can queue before Accept takes them.
                socketServer.Listen(50);
                // Loops until Accept throws, so the thread that calls this is blocked for the
                // server's lifetime.
                while (true)
                {
                    Socket clientSocket = socketServer.Accept();
                    System.Threading.Thread rtThread = new System.Threading.Thread(ReceiveData);
                    // Background threads do not keep the process alive after the main threads end.
                    rtThread.IsBackground = true;
                    rtThread.Start(clientSocket);
                    Console.WriteLine(string.Format("{0}\tIP : {1} is connecting.",
                        DateTime.Now.ToString("MM-dd hh:mm:ss"),
                        ((IPEndPoint)(clientSocket.RemoteEndPoint)).Address));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReceiveData(object obj)
        {
            Socket clientSocket = (Socket)obj;
            // 連線被重設後就讀不到對方位址，先記下來
            IPAddress clientAddress = ((IPEndPoint)(clientSocket.RemoteEndPoint)).Address;
            while (true)
            {
                try
                {
                    #region Receive
                    // 一次讀出一個完整的封包：BinaryFormatter 直接從連線讀取，不受封包大小與 TCP 分段影響
                    object packet = DeserializeObject(new NetworkStream(clientSocket));
                    int index = -1;

                    lock (thisLock)
                    {
                        // The socket is registered on its first packet, not on connect. Later
                        // packets move it to the end of the list: with [A, B], a packet from A
                        // gives [B, A].
                        index = SocketList.FindIndex(
                            delegate(Socket s) { return s.RemoteEndPoint.Equals(clientSocket.RemoteEndPoint); });

                        if (index < 0)
                        {
                            SocketList.Add(clientSocket);
                        }
                        else
                        {
                            SocketList.RemoveAt(index);
                            SocketList.Add(clientSocket);
                        }
                    }
                    #endregion
                    // Runs outside the lock; the handlers are only started here, and the loop goes
                    // straight back to reading.
                    ProcessPacket(clientSocket, packet);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("{0}\tIP : {1} is disconnected.\r\nError : {2}",
                        DateTime.Now.ToString("MM-dd hh:mm:ss"),
                        clientAddress,
                        ex.Message));
                    // Any failure ends the connection, including a closed socket, bad data or a
                    // type PacketBinder rejects: the client is removed, closed and its thread
                    // ended.
                    lock (thisLock)
                        SocketList.Remove(clientSocket);
                    if (clientSocket.Connected)     //被重設的連線已無法 Shutdown
                        clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                    // Ends this thread so the loop never reads from the closed socket again.
                    System.Threading.Thread.CurrentThread.Abort();
                }
            }
        }

        public void ProcessPacket(Socket socket, object obj)
        {
            if (obj == null)
            {
                return;
            }
            try
            {
                // Matches on obj.ToString(), which gives the full type name only for types that do
                // not override ToString; unknown types are ignored.
                switch (obj.ToString())
                {
                    case "MyPacket.RequestCurrentTasks_Packet":
                        ReturnAllTaskCallBack returnTasks = new ReturnAllTaskCallBack(UploadHost.Program.ReturnAllTask);
                        // BeginInvoke runs the handler on the thread pool. EndInvoke is never
                        // called, so exceptions thrown inside handlers do not reach this catch.
                        returnTasks.BeginInvoke(socket, null, null);
                        break;
                    case "MyPacket.RequestSetting_Packet":
                        ReturnInitialDataCallBack returninitialdata = new ReturnInitialDataCallBack(this.ReturnInitialData);
                        returninitialdata.BeginInvoke(socket, null, null);
                        break;
                    case "MyPacket.CheckUploadFolder_Packet":
                        ReturnCorrectFolderCallBack returnfolder = new ReturnCorrectFolderCallBack(this.ReturnFolderName);
                        returnfolder.BeginInvoke(socket, obj, null, null);
                        break;
                    case "MyPacket.Content":
                        AddContentCallBack ac = new AddContentCallBack(UploadHost.Program.AddNewContent);
                        ac.BeginInvoke(obj, null, null);
                        break;
                    case "MyPacket.NewTask_Packet":
                        AddTaskCallBack at = new AddTaskCallBack(UploadHost.Program.AddNewTask);
                        at.BeginInvoke(obj, null, null);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static byte[] SerializeObject(object obj)
        {
            // The object graph must be serializable or Serialize throws.
            IFormatter formatter = new BinaryFormatter();
            MemoryStream memBuf = new MemoryStream();
            formatter.Serialize(memBuf, obj);
            byte[] buffer = memBuf.ToArray();
            memBuf.Close();
            return buffer;
        }

        public static object DeserializeObject(Stream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PacketBinder();
            return formatter.Deserialize(stream);
        }

        private sealed class PacketBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes GetType return null for an unknown type, so unresolvable and
                // disallowed types both end in the same SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }

            // 只接受封包型別，以及封包欄位用到的基本型別、string、Guid 與其 List
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are checked by element type, so string[] (as in DestList) passes, and
                    // nested arrays recurse.
                    return IsAllowed(type.GetElementType());
                }
                // Any type from the packet assembly is accepted.
                if (type.Assembly == typeof(NewTask_Packet).Assembly)
                {
                    return true;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // List<T> passes only if T does, e.g. List<Guid> but not List<object>.
                    return IsAllowed(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive || type == typeof(string) || type == typeof(Guid);
            }
        }

        /// <summary>
        /// 回傳Server Initial Data
        /// </summary>
        private void ReturnInitialData(Socket socket)
        {
            ReturnInitailData_Packet packet = new ReturnInitailData_Packet();
            packet.ClientRootDir = ClientRootDir;
            packet.ServerRootDir = ServerRootDir;
            packet.DestList = DestNameList;
            try
            {
                Send(socket, SerializeObject(packet));
                // ServerList must be non-null. The client receives the settings packet first, then
                // one packet per server entry.
                if (ServerList.Count > 0)
                {
                    foreach (ReturnServerList_Packet r in ServerList)
                    {
                        Send(socket, SerializeObject(r));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReturnFolderName(Socket socket, object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                CheckUploadFolder_Packet uFolder = (CheckUploadFolder_Packet)obj;
                // Splits at the last backslash: "D:\Up\Photos" gives name "Photos" and parent
                // "D:\Up\".
                string originalFolderName = uFolder.FolderPath.Substring(uFolder.FolderPath.LastIndexOf('\\') + 1);
                string destPath = uFolder.FolderPath.Substring(0, uFolder.FolderPath.LastIndexOf('\\') + 1);
                string destFolderName = string.Empty;
                // The directory lookups run inside the UserLogon scope, which is disposed once the
                // reply is sent.
                using (MyLogon.UserLogon uLogon = new MyLogon.UserLogon()) //Logon Network
                {
                    // If the folder does not exist, no reply is sent and the client gets nothing.
                    if (!Directory.Exists(uFolder.FolderPath))
                    {
                        return;
                    }
                    int intMax = 0;
                    int intTemp = 0;
                    string strTemp = string.Empty;
                    // Contains matches substrings, so "OldPhotos-7" also counts, and intMax ends
                    // as the highest numeric suffix plus 1. With "Photos", "Photos-1" and
                    // "Photos-3" the result is "Photos-4". "Photos" itself has no '-', so the
                    // whole path fails to parse and is skipped.
                    foreach (string strPath in Directory.GetDirectories(destPath))
                    {
                        if (strPath.Contains(originalFolderName))
                        {
                            strTemp = strPath.Substring(strPath.LastIndexOf('-') + 1);
                            if (int.TryParse(strTemp, out intTemp))
                            {
                                if (intTemp >= intMax)
                                {
                                    intMax = intTemp + 1;
                                }
                            }
                        }
                    }
                    //找不到相同名稱
                    if (intMax == 0)
                    { destFolderName = originalFolderName + "-1"; }
                    else
                    { destFolderName = originalFolderName + "-" + intMax.ToString(); }
                    ReturnCorrectFolderName_Packet returnFolder = new ReturnCorrectFolderName_Packet();
                    returnFolder.FolderName = destFolderName;
                    // The reply goes only to the requesting socket.
                    Send(socket, SerializeObject(returnFolder));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region CallBack
        /// <summary>
        /// Each delegate matches its handler's signature so ProcessPacket can start the handler
        /// with BeginInvoke.
        /// </summary>
        public delegate void ReturnAllTaskCallBack(Socket socket);
        public delegate void ReturnInitialDataCallBack(Socket socket);
        public delegate void ReturnCorrectFolderCallBack(Socket socket, object obj);
        public delegate void AddContentCallBack(object obj);
        public delegate void AddTaskCallBack(object obj);
        #endregion
    }
}
