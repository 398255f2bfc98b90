/*
 * Keeps one TCP connection to a server, sends requests and new upload tasks to it as
 * BinaryFormatter-serialized packets, and turns the server's packets back into UI updates.
 * Connection and task state are static, so every Transmission instance shares one socket, the root
 * folders and the task being built. Client_Receive runs a loop that reads one object at a time
 * from the socket, checks its type through PacketBinder and hands it to ProcessPacket, which
 * dispatches on the type name to Form1 and NewTask handlers. To build a task, callers call
 * AddNewContent once per item, which sends that item at once, and then SendNewTask, which sends
 * the resource node and the task and resets both for the next task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UploadFiles;
using MyPacket;

namespace MyTransmission
{
    /// <summary>
    /// 儲存連上主機的相關資訊，其物件使用和 TcpClient 物件相同。
    /// </summary>
    public class Transmission
    {
        #region define
        /// <summary>
        /// 新增工作列資料
        /// </summary>
        /// <param name="obj"></param>
        public delegate void AddTaskCallBack(object obj);
        /// <summary>
        /// 新增子工作列資料到指定父工作列中
        /// </summary>
        /// <param name="obj"></param>
        public delegate void AddContentCallBack(object obj);
        /// <summary>
        /// 設定專案初始資料
        /// </summary>
        /// <param name="obj"></param>
        public delegate void SetInitialDataCallBack(object obj);
        /// <summary>
        /// 新增DB Server資訊到介面中
        /// </summary>
        /// <param name="Server"></param>
        public delegate void AddServerInfoCallBack(string Server, StructServerPath Path);
        /// <summary>
        /// 更新正確的檔名
        /// </summary>
        /// <param name="dir"></param>
        public delegate void UpdateUploadDirCallBack(string dir);
        #endregion

        /// <summary>
        /// Cleared on every connect attempt and whenever sending or receiving fails.
        /// </summary>
        public static bool IsWait = false;
        /// <summary>
        /// Records that a connection was made, so Connect can tell a dropped socket from one that
        /// never connected.
        /// </summary>
        public static bool Connected = false;
        public static int HostPort;             // 伺服器的埠號
        public static string HostIP;            // 伺服器的 IP
        public static string ClientRootDir;     // 目標根路徑
        public static string ServerRootDir;     // 來源根路徑
        public static string[] DestNameList;    // 目標端資料夾列表
        /// <summary>
        /// Shared by all instances: Client_Receive reads from it and every request method sends on
        /// it. Connect creates it when it is null and discards it after a lost connection.
        /// </summary>
        public static Socket socketClient;
        public static event Form1.EnableEventHandler Enable;
        /// <summary>
        /// Built up across AddNewContent calls and cleared by SendNewTask; null means no task is in
        /// progress.
        /// </summary>
        public static NewTask_Packet NewTask;
        /// <summary>
        /// Parent node for the resource items of the current task, created with it and cleared with
        /// it in SendNewTask.
        /// </summary>
        public static Content ResContent;
        public IPEndPoint ConnectedEP;          // 與主機連線的物件(包含主機 IP 和 port)

        public Transmission(string IP, int Port)
        {
            try
            {
                // The static host fields are assigned before the address is parsed, so they keep
                // the new values even when parsing throws.
                HostIP = IP;
                HostPort = Port;
                // IPAddress.Parse throws on a null or malformed address; the exception is rethrown
                // and no instance is produced.
                this.ConnectedEP = new IPEndPoint(IPAddress.Parse(HostIP), HostPort);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        ~Transmission()
        {
            // Because the socket is static, finalizing any one instance closes the connection that
            // all instances share.
            if (socketClient != null)
                socketClient.Close();
        }

        /// <summary>
        /// 嘗試連接到遠端主機
        /// </summary>
        /// <returns>
        /// 如果連接成功則返回 true ; 連接失敗則返回 false。
        /// </returns>
        public bool Connect()
        {
            try
            {
                // There are three cases: a connected socket returns true at once; a socket that
                // was connected and then dropped is closed and discarded, and false is returned so
                // the next call builds a fresh one; a socket that exists but never connected falls
                // through and is connected below.
                if (socketClient != null)
                {
                    if (socketClient.Connected)
                        return true;
                    else
                    {
                        // The flag is true here only if an earlier call connected, so this branch
                        // marks a dropped link rather than a first attempt.
                        if (Connected)
                        {
                            IsWait = false;
                            Connected = false;
                            socketClient.Close();
                            socketClient = null;
                            return false;
                        }
                            
                    }
                }
                else
                    socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                                                    ProtocolType.Tcp);
                // 連上遠端主機
                socketClient.Connect(ConnectedEP);
                IsWait = false;
                // Socket.Connect blocks until it succeeds or throws, so a failure arrives at the
                // catch block instead of reaching this test.
                if (socketClient.Connected)
                {
                    Connected = true;
                    return true;
                }
            }
            catch (System.Exception e)
            {
                IsWait = false;
                throw e;
            }
            return false;

        }

        /// <summary>
        /// 發送訊息封包
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="bytesSend"></param>
        public void Send(Socket socket, byte[] bytesSend)
        {
            try
            {
                // With no socket yet, nothing is sent and no error is raised.
                if (socket == null)
                    return;
                socket.Send(bytesSend, bytesSend.Length, SocketFlags.None);
                // The pause spaces out packets sent one after another.
                Thread.Sleep(30);
            }
            catch (System.Exception e)
            {
                // The exception is rethrown after logging, so each request method that calls Send
                // fails too.
                IsWait = false;
                Console.WriteLine(e.Message);
                // 送不出去就讓呼叫者知道，待送的任務不會被當成已送出而清掉
                throw e;
            }
        }

        public void Client_Receive()
        {
            // Runs for the life of the thread that calls it; a failure is logged and does not end
            // the loop.
            while (true)
            {
                try
                {
                    if (socketClient == null)
                    {
                        // Waits half a second between checks until Connect has created the socket.
                        Thread.Sleep(500);
                        continue;
                    }

                    if (socketClient.Connected)
                    {
                        // Each packet is read whole, straight from the connection: its size and
                        // how TCP splits or joins it do not matter.
                        ProcessPacket(socketClient, DeserializeObject(new NetworkStream(socketClient)));
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.Message);
                    IsWait = false;
                    // 讀不到完整封包（例如主機關閉連線）：關閉 socket，Connected 才會變成 false，
                    // 計時器才會重新連線
                    if (socketClient != null)
                        socketClient.Close();
                }
            }

        }

        /// <summary>
        /// Called from the receive loop with each object read off the socket; a null object is
        /// ignored.
        /// </summary>
        public void ProcessPacket(Socket socket, object obj)
        {
            if (obj == null)
                return;
            try
            {
                // Matches the object's ToString() text against full packet type names; a name that
                // is not listed is dropped without notice.
                switch (obj.ToString())
                {
                    case "MyPacket.ReturnInitailData_Packet":
                        SetInitialDataCallBack SICB = new SetInitialDataCallBack(OnSetInitialData);
                        // BeginInvoke runs the handler on a thread-pool thread, so the receive
                        // loop goes on to the next packet without waiting for it.
                        SICB.BeginInvoke(obj, null, null);
                        break;
                    case "MyPacket.ReturnServerList_Packet":
                        ReturnServerList_Packet rsl = (ReturnServerList_Packet)obj;
                        // Pairs the binary path and the resource path sent for one server, so both
                        // reach the combo box entry together.
                        StructServerPath ssp = new StructServerPath(rsl.BinaryPath, rsl.ResourcePath);
                        AddServerInfoCallBack ASICB = new AddServerInfoCallBack(UploadFiles.NewTask.AddComboBoxData);
                        // Also asynchronous, like the initial data handler.
                        ASICB.BeginInvoke(rsl.LocalServerName, ssp, null, null);
                        break;
                    case "MyPacket.ReturnCorrectFolderName_Packet":
                        ReturnCorrectFolderName_Packet rfn = (ReturnCorrectFolderName_Packet)obj;
                        UpdateUploadDirCallBack UUDCB = new UpdateUploadDirCallBack(UploadFiles.NewTask.UpdateUploadDirName);
                        // This and the cases below run synchronously on the receive thread, so the
                        // next packet is not read until the handler returns.
                        UUDCB.Invoke(rfn.FolderName);
                        break;
                    case "MyPacket.AddTask_Packet":
                        AddTaskCallBack ATCB = new AddTaskCallBack(Form1.AddNewTask);
                        ATCB.Invoke(obj);
                        break;
                    case "MyPacket.AddContent_Packet":
                        AddContentCallBack ACCB = new AddContentCallBack(Form1.AddNewContent);
                        ACCB.Invoke(obj);
                        break;
                    case "MyPacket.FinishAddNodes_Packet":
                        // Signals that the task and content nodes sent just before it are
                        // complete.
                        Form1.AddTaskViewEvent();
                        break;
                    case "MyPacket.UpdateTaskView_Packet":
                        Form1.UpdateTaskViewEvent(((UpdateTaskView_Packet)obj).obj);
                        break;
                    case "MyPacket.RemoveNode_Packet":
                        Form1.RemoveNodeEvent(((RemoveNode_Packet)obj).obj);
                        break;
                }

            }
            catch (System.Exception e)
            {
                // A failing handler only loses its own packet; the receive loop keeps reading.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 將傳遞內容轉成 byte[] 陣列
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static public byte[] SerializeObject(Object obj)
        {
            // 轉換物件
            IFormatter format = new BinaryFormatter();
            // Nothing is written before the serialized object to mark its length, so the receiver
            // relies on the formatter reading exactly one object from the stream.
            MemoryStream stream = new MemoryStream();
            format.Serialize(stream, obj);
            // 將轉換的物件結果儲存到 byte 陣列中
            byte[] objectBytes = stream.ToArray();

            // ToArray has already copied the bytes, so the stream can be closed before returning.
            stream.Close();

            return objectBytes;
        }

        /// <summary>
        /// 從資料流讀出一個封包並轉換成物件
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        static public object DeserializeObject(Stream stream)
        {
            // 將讀取到封包轉成物件並回傳
            IFormatter format = new BinaryFormatter();
            // Only packet types and plain System or System.Collections.Generic types from mscorlib
            // may be bound, so a reply cannot make the formatter build any other type. A type that
            // is refused throws SerializationException; the receive loop logs it and closes the
            // connection.
            format.Binder = new PacketBinder();
            // Blocks until a whole object has been read from the stream.
            return format.Deserialize(stream);
        }

        /// <summary>
        /// 只允許封包型別及基本型別的反序列化
        /// </summary>
        private sealed class PacketBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the simple assembly name is compared, so any version or public key of
                // MyPacket or mscorlib passes.
                string asmName = new AssemblyName(assemblyName).Name;
                bool allowed;
                if (asmName == "MyPacket")
                    allowed = true;
                else if (asmName == "mscorlib")
                {
                    // Generic arguments are cut off before the namespace is taken. Example:
                    // "System.Collections.Generic.List`1[[System.Guid, mscorlib]]" becomes
                    // "System.Collections.Generic.List`1".
                    string ns = typeName.Contains("[") ? typeName.Substring(0, typeName.IndexOf('[')) : typeName;
                    // Keeps the text before the last '.'; "System.Collections.Generic.List`1"
                    // gives "System.Collections.Generic". A name with no dot gives "", which
                    // matches neither allowed namespace.
                    ns = ns.Substring(0, Math.Max(ns.LastIndexOf('.'), 0));
                    // DelegateSerializationHolder is the type through which BinaryFormatter
                    // carries delegates, so it is refused by name.
                    allowed = (ns == "System" || ns == "System.Collections.Generic")
                              && !typeName.StartsWith("System.DelegateSerializationHolder");
                }
                else
                    allowed = false;

                // Type.GetType returns null when the type cannot be loaded, and that case throws
                // below as well.
                Type type = allowed ? Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)) : null;
                // The resolved type is checked again because the name test above looks only at the
                // outer type and not at its generic arguments or element type.
                if (type == null || !IsAllowedType(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Recursively accepts a type when it and every element or generic argument type come
            /// from MyPacket, or from System or System.Collections.Generic in mscorlib, and no
            /// delegate is among them.
            /// </summary>
            private static bool IsAllowedType(Type type)
            {
                // Arrays unwrap to their element type, so Guid[] is judged as Guid.
                if (type.HasElementType)
                    return IsAllowedType(type.GetElementType());
                if (type.IsGenericType)
                {
                    // Each type argument must pass; List<Guid> does, while a list whose argument
                    // type comes from another assembly does not.
                    foreach (Type arg in type.GetGenericArguments())
                        if (!IsAllowedType(arg))
                            return false;
                }
                // Delegate types are refused whatever assembly they come from, MyPacket included.
                if (typeof(Delegate).IsAssignableFrom(type))
                    return false;
                string asmName = type.Assembly.GetName().Name;
                if (asmName == "MyPacket")
                    return true;
                if (asmName == "mscorlib")
                    return (type.Namespace == "System" || type.Namespace == "System.Collections.Generic")
                           && type.FullName != null
                           && !type.FullName.StartsWith("System.DelegateSerializationHolder");
                return false;
            }
        }

        /// <summary>
        /// 請求主機目前的工作列表
        /// </summary>
        public void RequestCurrentTasks()
        {
            // The current task list arrives later as AddTask_Packet, AddContent_Packet and related
            // packets handled in ProcessPacket.
            RequestCurrentTasks_Packet rct = new RequestCurrentTasks_Packet();
            byte[] bytesSend;
            try
            {
                bytesSend = SerializeObject(rct);
                Send(socketClient, bytesSend);

                // Both root folders are set only in OnSetInitialData, so the settings request is
                // sent again on each call until initial data has arrived.
                if (string.IsNullOrEmpty(ClientRootDir) && string.IsNullOrEmpty(ServerRootDir))
                    RequestSetting();
            }
            catch (System.Exception err) { throw err; }
        }

        /// <summary>
        /// 請求主機有哪些可用的設定檔
        /// </summary>
        public void RequestSetting()
        {
            RequestSetting_Packet rs = new RequestSetting_Packet();
            byte[] bytesSend;
            try
            {
                // The server list is cleared before the request goes out, because the reply to it
                // fills the list again through AddComboBoxData.
                if (UploadFiles.NewTask.ServerData == null)
                    UploadFiles.NewTask.ServerData = new List<ComboBoxData>();
                else if (UploadFiles.NewTask.ServerData.Count > 0)
                    UploadFiles.NewTask.ServerData.Clear();
                bytesSend = SerializeObject(rs);
                Send(socketClient, bytesSend);
            }
            catch (System.Exception err) { throw err; }
        }

        /// <summary>
        /// Runs on a thread-pool thread started in ProcessPacket, so the static fields it writes
        /// can change while other threads read them.
        /// </summary>
        public void OnSetInitialData(object obj)
        {
            try
            {
                ReturnInitailData_Packet InitialData = (ReturnInitailData_Packet)obj;
                ClientRootDir = InitialData.ClientRootDir;
                ServerRootDir = InitialData.ServerRootDir;
                DestNameList = InitialData.DestList;
                // Enable is raised without a null check, so a subscriber must be attached before
                // initial data arrives or this line throws.
                Enable(null, null);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        public void AddNewContent(ContentType type, string source, string dest)
        {
            byte[] bytesSend;

            try
            {
                // The first item of a task creates it; its name is the user name followed by
                // month-day and a 12-hour hour-minute time in parentheses.
                if (NewTask == null)
                {
                    NewTask = new NewTask_Packet(string.Format("{0}({1})", System.Environment.UserName,
                                                        DateTime.Now.ToString("MM-dd hhmm")));
                    NewTask.ContentList = new List<Guid>();
                    NewTask.ID = Guid.NewGuid();
                }
                // The resource node is created together with the task and is parented to the
                // task's ID.
                if (ResContent == null)
                {
                    ResContent = new Content();
                    ResContent._ID = Guid.NewGuid();
                    ResContent.ParentID = NewTask.ID;
                    ResContent.Type = ContentType.EM_RESOURCE;
                    ResContent.Status = ProgressStatus.EM_NOTUPLOAD;
                    ResContent.Source = "";
                    ResContent.Dest = String.Empty;
                    ResContent.ZipList = new List<string>();
                    ResContent.SubList = new List<Guid>();
                }
                    
                // Each item starts with zero sizes and not-uploaded status.
                Content cont = new Content();
                cont._ID = Guid.NewGuid();
                cont.Type = type;
                cont.Status = ProgressStatus.EM_NOTUPLOAD;
                cont.Source = source;
                cont.Dest = dest;
                cont.CurrentSize = 0;
                cont.TotalSize = 0;

                // The four database and wdb types go under the resource node; every other type is
                // attached straight to the task.
                switch (type)
                {
                    case ContentType.EM_DATAFDB:
                    case ContentType.EM_LUAFDB:
                    case ContentType.EM_MODELFDB:
                    case ContentType.EM_WDB:
                        {
                            // The data, LUAScript, model and wdb parts go under one resource node,
                            // which is added to the task only once, on the first such item. Its
                            // folder is the dest path up to and including its last '\\'. Example:
                            // "a\\b\\c.dll" gives "a\\b\\".
                            if (String.IsNullOrEmpty(ResContent.Dest))
                            {
                                ResContent.Dest = dest.Substring(0, dest.LastIndexOf('\\') + 1);
                                // The node's ID enters the task's list here, but the node itself
                                // is sent only by SendNewTask.
                                NewTask.ContentList.Add(ResContent.ID);
                            }
                            cont.ParentID = ResContent.ID;
                            ResContent.SubList.Add(cont.ID);
                            break;
                        }
                    default:
                        {
                            // Items that are not resources are listed directly in the task's
                            // content list.
                            cont.ParentID = NewTask.ID;
                            NewTask.ContentList.Add(cont.ID);
                            break;
                        }
                }
                // Each item is sent as soon as it is added, so the server receives items before
                // the resource node and task that reference them.
                bytesSend = SerializeObject(cont);
                Send(socketClient, bytesSend);
            }
            catch (System.Exception err) { throw err; }
        }

        public void SendNewTask(string country, string folder)
        {
            byte[] bytesSend;
            try
            {
                // The resource node is sent before the task, and only when it has children. Either
                // way it is dropped with the task, so the next task makes its own.
                if ((ResContent != null) && (ResContent.SubList.Count > 0))
                {
                    // Sent before the task, so the server has the resource node before the task
                    // that lists it.
                    bytesSend = SerializeObject(ResContent);
                    Send(socketClient, bytesSend);
                    ResContent = null;
                }
                // With no task in progress nothing more is sent; any resource node was already
                // sent and cleared above.
                if (NewTask == null)
                    return;
                // Country and remote folder are set only now, just before the task is sent.
                NewTask.Country = country;
                NewTask.RemoteFolder = folder;
                bytesSend = SerializeObject(NewTask);
                Send(socketClient, bytesSend);
                NewTask = null;
                // Clearing both fields means the next AddNewContent call starts a new task and a
                // new resource node.
                ResContent = null;
            }
            catch (System.Exception err) { throw err; }
        }

        public void CheckUploadFolder(string folder)
        {
            byte[] bytesSend;
            // Asks the server about the given folder path; nothing here waits for a reply.
            CheckUploadFolder_Packet cuf = new CheckUploadFolder_Packet();
            cuf.FolderPath = folder;
            try
            {
                bytesSend = SerializeObject(cuf);
                Send(socketClient, bytesSend);
            }
            catch (System.Exception err) { throw err; }
        }


    } // end of class

} // end of namespace
