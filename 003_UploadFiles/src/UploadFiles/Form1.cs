/*
 * Main window of an upload client. It connects to a server through a Transmission object, keeps
 * static lists of upload tasks and their content items taken from packets, and shows them as a
 * tree of up to three levels in treeListView1. The constructor wires static events from
 * Transmission and NewTask to instance handlers, reads the host and port from Client.ini, and
 * starts a background receive thread. A one-second timer retries the connection, calls
 * client.RequestCurrentTasks until the first task node is shown, and wipes the tree and lists when
 * the socket drops. AddTaskViewEvent, UpdateTaskViewEvent and RemoveNodeEvent pass through static
 * events to instance methods that switch to the UI thread before touching the tree, and every tree
 * node carries the Guid of its task or content in Tag for lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using MyPacket;
using MyTransmission;
using Lyquidity.Controls.ExtendedListViews;

namespace UploadFiles
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The single NewTask window. It is kept so a second menu click can reuse or replace it,
        /// and so a disconnect or exit can close it.
        /// </summary>
        private NewTask NewTaskForm = null;
        /// <summary>
        /// Guards TaskList, ContentList and the tree updates. Both the static packet handlers and
        /// the UI-side view methods take this one lock.
        /// </summary>
        private static Object thisLock = new Object();

        /// <summary>
        /// Set by AddTaskView once a task node has been added, and cleared by the timer on
        /// disconnect. While it is false, every connected tick asks the server again for its
        /// current tasks.
        /// </summary>
        private static bool IsGetNodes = false;
        /// <summary>
        /// Content items from AddContent_Packet. Each one is linked by ParentID either to a task ID
        /// or to another content's ID. It is static so the static handlers can reach it.
        /// </summary>
        private static List<Content> ContentList;
        /// <summary>
        /// Tasks built from AddTask_Packet, unique by ID. AddTaskView turns each one that is not
        /// yet shown into a top-level node.
        /// </summary>
        private static List<UploadTask> TaskList;
        /// <summary>
        /// Shared connection object. The End menu item sets it back to null, which makes the timer
        /// and the NewTask forwarding handlers do nothing.
        /// </summary>
        public static Transmission client;

        // 自訂委派函式
        /// <summary>
        /// 啟動連線
        /// </summary>
        public delegate bool ClientSocketConnect();

        /// <summary>
        /// 啟用新任務選單
        /// </summary>
        public delegate void EnableEventHandler(object sender, EventArgs e);

        /// <summary>
        /// 新增資料到 ListView
        /// </summary>
        public delegate void AddTaskViewCallBack();
        /// <summary>
        /// Static so code without a Form1 reference can reach the instance method the constructor
        /// subscribes. It is raised through AddTaskViewEvent.
        /// </summary>
        public static event AddTaskViewCallBack OnAddTaskView;

        /// <summary>
        /// 更新 ListView 資料
        /// </summary>
        public delegate void UpdateTaskViewCallBack(Object obj);
        /// <summary>
        /// Raised through UpdateTaskViewEvent. The argument is an UploadTask or a Content; any
        /// other object is ignored by the handler.
        /// </summary>
        public static event UpdateTaskViewCallBack OnUpdateTaskView;

        /// <summary>
        /// 刪除 ListView 節點
        /// </summary>
        public delegate void RemoveTreeListNodeCallBack(Object obj);
        /// <summary>
        /// Raised through RemoveNodeEvent, with the same UploadTask or Content argument as the
        /// update event.
        /// </summary>
        public static event RemoveTreeListNodeCallBack OnRemoveNode;

        /// <summary>
        /// 要求重新取得目前的任務
        /// </summary>
        public delegate void RequestCurrentTasksCallBack();

        /// <summary>
        /// 立即變更 Title
        /// </summary>
        public delegate void ChangeTitleCallBack(string title);

        /// <summary>
        /// Sets up the lists and handlers first, and only then creates the connection and starts
        /// receiving.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Ticks are delivered through the UI message loop, so the first tick cannot run before
            // this constructor returns, even though the timer starts here.
            timer1.Start();

            // Any failure here is only shown in a message box, and the form still opens. If the
            // failure comes before client is assigned, client stays null and the timer never tries
            // to connect.
            try
            {
                // 加入事件 handler
                Transmission.Enable	+= new EnableEventHandler(tsmi_NewTask_Enable);
                OnAddTaskView += new AddTaskViewCallBack(AddTaskView);
                OnUpdateTaskView += new UpdateTaskViewCallBack(UpdateTaskView);
                OnRemoveNode += new RemoveTreeListNodeCallBack(RemoveTreeListNode);

                NewTask.SendContent += new NewTask.SendContentEventHandler(OnAdd_New_Content);
                NewTask.SendTask += new NewTask.SendTaskEventHandler(OnSend_Task);
                NewTask.CheckFolder += new NewTask.CheckExistFolderEventHandler(OnCheck_Folder);

                // The lists are created here rather than at declaration, so they stay null until a
                // Form1 exists. The static packet handlers check for that and drop data that
                // arrives earlier.
                ContentList = new List<Content>();
                TaskList = new List<UploadTask>();
                thisLock = new Object();

                //設定ini路徑
	            IniFunc.Ini.SetPath(@".\Client.ini");

                // SetPath must come first so these reads use Client.ini. The values come from the
                // BOOT section, and 54321 is passed as the fallback port.
                string ip = IniFunc.Ini.Read("BOOT", "HostIP", "");
                int port = IniFunc.Ini.ReadInt("BOOT", "Port", 54321);

                // 實體化連線物件
                client = new Transmission(ip, port);

                // IsBackground lets the process end on Application.Exit without waiting for this
                // receive loop to return.
                Thread Receive_Thread = new Thread(client.Client_Receive);
                Receive_Thread.IsBackground = true;
                Receive_Thread.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 定時檢查連線狀態
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Does two independent things each tick: it starts a connection attempt if none is
            // pending, then reflects the socket state in the title, the menu and the tree.
            try
            {
                if (client != null && !Transmission.IsWait)
                {
                    // IsWait is set before the asynchronous Connect starts, so the next tick does
                    // not start a second attempt. This method never clears it.
                    Transmission.IsWait = true;
                    ClientSocketConnect run = new ClientSocketConnect(client.Connect);
                    // BeginInvoke runs Connect on a thread-pool thread, so the UI thread is not
                    // blocked. The bool it returns is not read.
                    run.BeginInvoke(null, null);
                }

                // While socketClient is null, neither branch runs and nothing in the window
                // changes.
                if (Transmission.socketClient != null)
                {
                    if (Transmission.socketClient.Connected)
                    {
                        this.Text = "上傳工具 - 已連線";
                        tsmi_NewTask.Enabled = true;
                        // This repeats every tick until AddTaskView actually adds a node. A
                        // request whose reply adds no node is therefore sent again a second later.
                        if (!IsGetNodes)
                        {
                            // 取得目前 Server 上的任務
                            RequestCurrentTasksCallBack run = new RequestCurrentTasksCallBack(client.RequestCurrentTasks);
                            // Asynchronous like Connect, so the tick returns at once.
                            run.BeginInvoke(null, null);
                        }
                    }
                    else
                    {
                        // Disconnected: everything shown came from the server, so it is discarded.
                        // IsGetNodes is reset so the full list is requested again after
                        // reconnecting.
                        this.Text = "上傳工具 - 連線中";
                        if (NewTaskForm != null)
                            if (NewTaskForm.Visible)
                                NewTaskForm.Close();
                        
                        // 清除檔案列表及任務
                        treeListView1.Nodes.Clear();
                        treeListView1.Refresh();
                        // The lists are cleared under the lock because the static packet handlers
                        // add to them under the same lock.
                        lock (thisLock)
                        {
                            TaskList.Clear();
                            ContentList.Clear();
                        }

                        tsmi_NewTask.Enabled = false;
                        IsGetNodes = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during a tick goes into the title instead of a dialog, so the timer
                // keeps running without a modal box popping up every second.
                this.Text = "上傳工具 - " + ex.Message;
            }
        }

        /// <summary>
        /// 加入新檔案
        /// </summary>
        private void tsmi_NewTask_Click(object sender, EventArgs e)
        {
            // Allows only one NewTask window. A visible one is left alone; a hidden one is closed
            // and replaced by a fresh instance.
            if (NewTaskForm != null)
                if (NewTaskForm.Visible == true)	// 該視窗已開啟
                    return;
                else
                    NewTaskForm.Close();

            NewTaskForm = new NewTask();
            NewTaskForm.Show();
        }

        /// <summary>
        /// 結束程式
        /// </summary>
        private void tsmi_End_Click(object sender, EventArgs e)
        {
            // Clearing client makes the NewTask forwarding handlers return early if they are
            // raised while the program closes.
            if (client != null)
                client = null;
            if (NewTaskForm != null)
                NewTaskForm.Close();

            this.Close();
            // Exit ends the message loop. The receive thread is a background thread, so it does
            // not keep the process alive.
            Application.Exit();
		}

        /// <summary>
        /// 改變 Title
        /// </summary>
        private void Form1_ChangeTitle(string title)
        {
            try
            {
                // Invoke blocks until the UI thread has set the title, unlike the BeginInvoke
                // calls elsewhere in this form.
                if (this.InvokeRequired)
                {
                    ChangeTitleCallBack c = new ChangeTitleCallBack(Form1_ChangeTitle);
                    this.Invoke(c, new object[] { title });
                }
                else
                    this.Text = title;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\tat Form1_ChangeTitle");
            }
        }

        /// <summary>
        /// NewTask Enable 事件
        /// </summary>
        private void tsmi_NewTask_Enable(object sender, EventArgs e)
        {
            try
            {
                // When raised on another thread, BeginInvoke posts this same call to the UI thread
                // and returns without waiting. The queued call then takes the else branch.
                if (this.InvokeRequired)
                {
                    EnableEventHandler en = new EnableEventHandler(tsmi_NewTask_Enable);
                    this.BeginInvoke(en, new object[] { sender, e });
                }
                else
                    tsmi_NewTask.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\tat tsmi_NewTask_Enable");
            }
        }

        /// <summary>
        /// 處理 將新的檔案夾到任務單,把封包傳出去
        /// </summary>
        private void OnAdd_New_Content(ContentType type, string source, string dest)
        {
            try
            {
                // Returns silently once client is null, so content handed over after End is
                // dropped.
                if (client == null)
                    return;

                client.AddNewContent(type, source, dest);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat OnAdd_New_Content");
            }
        }

        /// <summary>
        /// 產生新任務
        /// </summary>
        private void OnSend_Task(string country, string folder)
        {
            try
            {
                // Same null guard as OnAdd_New_Content, so no task is sent once client has been
                // cleared.
                if (client == null)
                    return;

                client.SendNewTask(country, folder);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat OnSend_Task");
            }
        }

        /// <summary>
        /// 檢查 server 端是否已經有存在此國家目錄
        /// </summary>
        private void OnCheck_Folder(string folder)
        {
            try
            {
                // Same null guard, so no folder check is made once client has been cleared.
                if (client == null)
                    return;

                client.CheckUploadFolder(folder);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat OnCheck_Folder");
            }
        }

        /// <summary>
        /// 轉換 string for ContentType
        /// </summary>
        private static string GetContentName(ContentType type)
        {
            try
            {
                string str = "";

                // A value with no case keeps the empty string, so the name cell of that node stays
                // blank.
                switch (type)
                {
                    case ContentType.EM_SLIMCLIENT:
                        str = "Slim Client";
                        break;
                    case ContentType.EM_FULLCLIENT:
                        str = "Full Client";
                        break;
                    case ContentType.EM_CLIENTPATCH:
                        str = "Client Patch";
                        break;
                    case ContentType.EM_BINARY:
                        str = "Binary";
                        break;
                    case ContentType.EM_GLOBALDB:
                        str = "GlobalDB";
                        break;
                    case ContentType.EM_RESOURCE:
                        str = "Resource";
                        break;
                    case ContentType.EM_DATAFDB:
                        str = "data.fdb";
                        break;
                    case ContentType.EM_LUAFDB:
                        str = "LUAScript.fdb";
                        break;
                    case ContentType.EM_MODELFDB:
                        str = "model.fdb";
                        break;
                    case ContentType.EM_WDB:
                        str = "wdb";
                        break;
                    case ContentType.EM_OTHER:
                        str = "其它";
                        break;
                }

                return str;
            }
            catch(Exception e)
            {
                throw(e);
            }
        }

        /// <summary>
        /// 轉換 string for ProgressStatus
        /// </summary>
        private static string GetStatusString(ProgressStatus status)
        {
            try
            {
                string str = "";

                switch (status)
                {
                    // EM_NOTUPLOAD shows an empty status cell. Any value not listed falls through
                    // to the default text.
                    case ProgressStatus.EM_NOTUPLOAD:   str = ""; break;
                    case ProgressStatus.EM_COPYING:     str = "複製中"; break;
                    case ProgressStatus.EM_COPIED:      str = "複製完畢"; break;
                    case ProgressStatus.EM_COMPRESSING: str = "壓縮中"; break;
                    case ProgressStatus.EM_COMPRESSED:  str = "壓縮完畢"; break;
                    case ProgressStatus.EM_UPLOADING:   str = "上傳中"; break;
                    case ProgressStatus.EM_FINISH:      str = "完成"; break;
                    default:                            str = "嗯栽啦！"; break;
                }

                return str;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// 推送新 檔案 資料
        /// </summary>
        public static void AddNewContent(Object obj)
        {
            try
            {
                // Only null is filtered. An object that is not an AddContent_Packet throws
                // InvalidCastException on the cast and ends in the message box.
                if (obj == null)
                    return;

                AddContent_Packet packet = (AddContent_Packet)obj;

                // ContentList is null until the Form1 constructor runs, and packets that arrive
                // before then are dropped.
                if (ContentList != null)
                {
                    // Duplicate IDs are ignored. The first Content seen with an ID is kept, and
                    // later packets with the same ID neither replace nor update it.
                    lock (thisLock)
                    {
                        // 確認 List 有無此檔案
                        if (ContentList.Find(delegate(Content c) { return c.ID.Equals(packet.content.ID); }) == null)
                            ContentList.Add(packet.content);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat AddNewContent");
            }
        }

        /// <summary>
        /// 推送新 任務 資料
        /// </summary>
        public static void AddNewTask(Object obj)
        {
            try
            {
                if (obj == null)
                    return;

                AddTask_Packet packet = (AddTask_Packet)obj;

                if (TaskList != null)
                {
                    // The task is rebuilt from the packet's fields with 0 as the last constructor
                    // argument. Its ContentList is then assigned from the packet's task.
                    UploadTask task = new UploadTask(
                                            packet.Task.ID, 
                                            packet.Task.TaskName, 
                                            packet.Task.Country, 
                                            packet.Task.RemoteFolder,
                                            0);
                    task.ContentList = packet.Task.ContentList;

                    // Same rule as AddNewContent: a task whose ID is already listed is skipped,
                    // even though a new UploadTask was just built for it.
                    lock (thisLock)
                    {
                        // 確認 List 有無此檔案
                        if (TaskList.Find(delegate(UploadTask t) { return t.ID.Equals(packet.Task.ID); }) == null)
                        {
                            TaskList.Add(task);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat AddNewTask");
            }
        }

        /// <summary>
        /// 新增資料到 ListView
        /// </summary>
        private void AddTaskView()
        {
            try
            {
                // The lock is taken before the InvokeRequired check. On a worker thread
                // BeginInvoke only queues the call and returns, so the lock is released before the
                // UI thread runs the queued call and takes the lock again.
                lock (thisLock)
                {
                    if (this.treeListView1.InvokeRequired)
                    {
                        AddTaskViewCallBack c = new AddTaskViewCallBack(AddTaskView);
                        this.treeListView1.BeginInvoke(c);
                    }
                    else
                    {
                        // 先把任務丟進 ListView
                        foreach (UploadTask Task in TaskList)
                        {
                            bool isFind = false;
                            foreach (TreeListNode Node in this.treeListView1.Nodes)
                            {
                                // Every top-level node's Tag must hold a Guid, because the cast
                                // throws for any other Tag.
                                if (((Guid)Node.Tag).Equals(Task.ID))
                                {
                                    isFind = true;
                                    break;
                                }
                            }

                            if (!isFind)
                            {
                                // The task row shows its name, country and the ratio of finished
                                // contents to contents, and leaves the size, time and path cells
                                // empty.
                                TreeListNode node = new TreeListNode();
                                node.Text = Task.TaskName;
                                node.Tag = Task.ID;
                                node.SubItems.Add(Task.Country);
                                // The sub items must be added in column order: country, status,
                                // size, remaining time, path. UpdateTaskView writes them by these
                                // positions, the values of ColumnNum.
                                node.SubItems.Add(String.Format("完成比例：{0}/{1}", Task.FinishCount, Task.ContentList.Count));
                                node.SubItems.Add("");
                                node.SubItems.Add("");
                                node.SubItems.Add("");

                                // Builds at most two levels under a task: contents whose ParentID
                                // is the task ID, and their direct children. Deeper contents are
                                // not shown. Both loops scan the whole ContentList for every task.
                                foreach (Content content in ContentList)
                                {
                                    if (content.ParentID.Equals(Task.ID))
                                    {
                                        TreeListNode main_node = new TreeListNode();
                                        main_node.Tag = content.ID;
                                        main_node.Text = GetContentName(content.Type);
                                        // Second-level rows leave the country, size and time cells
                                        // empty, and show the content's Dest in the path column.
                                        main_node.SubItems.Add("");
                                        main_node.SubItems.Add(GetStatusString(content.Status));
                                        main_node.SubItems.Add("");
                                        main_node.SubItems.Add("");
                                        main_node.SubItems.Add(content.Dest);

                                        foreach (Content sub_content in ContentList)
                                        {
                                            if (sub_content.ParentID.Equals(content.ID))
                                            {
                                                // Third-level rows show status, size and Dest, with
                                                // empty country and time cells.
                                                TreeListNode sub_node = new TreeListNode();
                                                sub_node.Tag = sub_content.ID;
                                                sub_node.Text = GetContentName(sub_content.Type);
                                                sub_node.SubItems.Add("");
                                                sub_node.SubItems.Add(GetStatusString(sub_content.Status));

                                                // Size formatting, repeated in UpdateTaskView. Zero
                                                // or less shows 未知, and values up to 1024 show
                                                // bytes, so 1024 itself is "1024 bytes". Values
                                                // below 1048576 show KB with up to two decimals,
                                                // e.g. 1536 gives "1.5 KB". From 1048576 on they
                                                // show MB, e.g. 3145728 gives "3 MB".
                                                if (sub_content.TotalSize <= 0)
                                                    sub_node.SubItems.Add("未知");
                                                else if (sub_content.TotalSize <= 1024)
                                                    sub_node.SubItems.Add(String.Format("{0} bytes", sub_content.TotalSize));
                                                else if (sub_content.TotalSize >= 1024 && sub_content.TotalSize < (1024 * 1024))
                                                    sub_node.SubItems.Add(String.Format("{0:0.##} KB", (double)sub_content.TotalSize / 1024));
                                                else if (sub_content.TotalSize >= (1024 * 1024))
                                                    sub_node.SubItems.Add(String.Format("{0:0.##} MB", (double)sub_content.TotalSize / 1024 / 1024));

                                                sub_node.SubItems.Add("");
                                                sub_node.SubItems.Add(sub_content.Dest);
                                                main_node.Nodes.Add(sub_node);
                                            }
                                        }
                                        node.Nodes.Add(main_node);
                                    }
                                }
                                this.treeListView1.Nodes.Add(node);
                                this.treeListView1.Refresh();

                                // IsGetNodes becomes true only when at least one node is added,
                                // and that is what stops the timer's repeated task requests.
                                if (!IsGetNodes)
                                    IsGetNodes = true;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat UpdateTaskView");
            }
        }
        /// <summary>
        /// AddTaskView 觸發事件
        /// </summary>
        public static void AddTaskViewEvent()
        {
            // Raises the event directly. A Form1 must already have been constructed, since its
            // constructor is what subscribes the handler.
            OnAddTaskView();
        }

        /// <summary>
        /// UpdateTaskView 觸發事件
        /// </summary>
        public static void UpdateTaskViewEvent(Object obj)
        {
            // Same precondition as AddTaskViewEvent: the constructor must have subscribed
            // UpdateTaskView first.
            OnUpdateTaskView(obj);
        }

        /// <summary>
        /// RemoveNodeEvent 觸發事件
        /// </summary>
        public static void RemoveNodeEvent(Object obj)
        {
            // Same precondition: the constructor must have subscribed RemoveTreeListNode first.
            OnRemoveNode(obj);
        }

        /// <summary>
        /// 變更 ListView 目前 Progress 資料
        /// </summary>
        private void UpdateTaskView(Object obj)
        {
            try
            {
                lock (thisLock)
                {
                    // Same lock-then-BeginInvoke pattern as AddTaskView. The object is passed
                    // unchanged to the queued call.
                    if (this.treeListView1.InvokeRequired)
                    {
                        UpdateTaskViewCallBack c = new UpdateTaskViewCallBack(UpdateTaskView);
                        this.treeListView1.BeginInvoke(c, obj);
                    }
                    else
                    {
                        // An UploadTask updates its top-level row only. A Content updates a row
                        // two or three levels deep.
                        if (obj is UploadTask)
                        {
                            UploadTask task = (UploadTask)obj;

                            for (int i = 0; i < this.treeListView1.Nodes.Count; i++)
                            {
                                if (((Guid)this.treeListView1.Nodes[i].Tag).Equals(task.ID))
                                {
                                    TreeListNode node = this.treeListView1.Nodes[i];

                                    // The status cell shows finished contents over the total, e.g.
                                    // 完成比例：2/5.
                                    node.SubItems[(int)ColumnNum.EM_STATUS].Text = String.Format("完成比例：{0}/{1}", task.FinishCount, task.ContentList.Count);
                                   
                                    if (task.Status != ProgressStatus.EM_FINISH)	// 完成不必再算
                                    {
                                        // While CurrentSize is zero or less, the time cell keeps
                                        // whatever text it had.
                                        if (task.CurrentSize > 0)	// 必須要有上傳過，否則除數為零
                                        {
                                            // 計算秒數 = 未完成大小 × (花費時間 / 完成大小)
                                            long size = task.TotalSize - task.CurrentSize;
                                            // The remaining time scales the elapsed time by the
                                            // bytes left, read as seconds by the formatting below.
                                            // TotalSize 10000000, CurrentSize 2500000 and
                                            // UploadTime 30 give 7500000 × 30 / 2500000 = 90,
                                            // shown as 1分30秒; 5400 would show 1小時30分. A
                                            // CurrentSize above TotalSize gives a negative value
                                            // and an empty cell.
                                            long sec = (long)((size) * ((double)task.UploadTime / (double)task.CurrentSize));

                                            if (sec < 0)
                                                node.SubItems[(int)ColumnNum.EM_TIME].Text = "";
                                            else if (sec < 60)
                                                node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}秒", sec);
                                            else if (sec >= 60 && sec < 3600)	// 1hr
                                                node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}分{1}秒", sec / 60, sec % 60);
                                            else if (sec >= 3600)
                                                node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}小時{1}分", sec / 60 / 60, (sec % 3600) / 60);
                                        }
                                    }
                                    else
                                        node.SubItems[(int)ColumnNum.EM_TIME].Text = "";

                                    // Writes the same node back into its slot and stops at the
                                    // first match.
                                    this.treeListView1.Nodes[i] = node;
                                    break;
                                }
                            }
                        }
                        else if (obj is Content)
                        {
                            Content content = (Content)obj;

                            for(int i=0; i< this.treeListView1.Nodes.Count; i++) 
                            {
                                // 父層
                                if (((Guid)this.treeListView1.Nodes[i].Tag).Equals(content.ParentID))
                                {	
                                    for (int j = 0; j < this.treeListView1.Nodes[i].Nodes.Count; j++)
                                    {
                                        // Root content
                                        if (((Guid)this.treeListView1.Nodes[i].Nodes[j].Tag).Equals(content.ID))
                                        {	
                                            // node is the object held in the tree, so setting its
                                            // cell texts changes the row directly.
                                            TreeListNode node = this.treeListView1.Nodes[i].Nodes[j];
                                            node.SubItems[(int)ColumnNum.EM_STATUS].Text = GetStatusString(content.Status);

                                            if (content.TotalSize <= 0)
                                                node.SubItems[(int)ColumnNum.EM_SIZE].Text = "未知";
                                            else if (content.TotalSize <= 1024)
                                                node.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0} bytes", content.TotalSize);
                                            else if (content.TotalSize >= 1024 && content.TotalSize < (1024 * 1024))
                                                node.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0:0.##} KB", (double)content.TotalSize / 1024);
                                            else if (content.TotalSize >= (1024 * 1024))
                                                node.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0:0.##} MB", (double)content.TotalSize / 1024 / 1024);

                                            if (content.Status != ProgressStatus.EM_FINISH)
                                            {
                                                if (content.CurrentSize > 0)
                                                {
                                                    long size = content.TotalSize - content.CurrentSize;
                                                    // Same estimate as for tasks, but it uses the
                                                    // content's TotalTime as the elapsed time.
                                                    long sec = (long)((size) * ((double)content.TotalTime / (double)content.CurrentSize));

                                                    if (sec < 0)
                                                        node.SubItems[(int)ColumnNum.EM_TIME].Text = "";
                                                    else if (sec < 60)
                                                        node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}秒", sec);
                                                    else if (sec >= 60 && sec < 3600)	// 1hr
                                                        node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}分{1}秒", sec / 60, sec % 60);
                                                    else if (sec >= 3600)
                                                        node.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}小時{1}分", sec / 60 / 60, (sec % 3600) / 60);
                                                }
                                            }
                                            else
                                                node.SubItems[(int)ColumnNum.EM_TIME].Text = "";

                                            node.SubItems[(int)ColumnNum.EM_PATH].Text = content.Dest;
                                            this.treeListView1.Nodes[i].Nodes[j] = node;
                                            // Leaves the method at once after the update, so the
                                            // final Refresh call below is not reached on this
                                            // path.
                                            return;
                                        }
                                    }
                                    // The parent task was found, so no other top-level node is
                                    // searched, even if the content ID was not under it.
                                    break;
                                }
                                else
                                {
                                    // Second case: the parent may be a second-level content of
                                    // this task. It is found by walking FirstChild and
                                    // NextSibling, and the matching child is changed in place
                                    // through subNode1.
                                    for (TreeListNode subNode = (TreeListNode)this.treeListView1.Nodes[i].FirstChild(); 
                                                     subNode != null; 
                                                     subNode = (TreeListNode)subNode.NextSibling())
                                    {
                                        // 第二層
                                        if (((Guid)subNode.Tag).Equals(content.ParentID))
                                        {
                                            for (TreeListNode subNode1 = (TreeListNode)subNode.FirstChild(); 
                                                              subNode1 != null; 
                                                              subNode1 = (TreeListNode)subNode1.NextSibling())
                                            {
                                                // 第三層
                                                if (((Guid)subNode1.Tag).Equals(content.ID))
                                                {
                                                    // Applies the same status, size, time and path
                                                    // updates as the second-level case, here to the
                                                    // third-level row.
                                                    subNode1.SubItems[(int)ColumnNum.EM_STATUS].Text = GetStatusString(content.Status);

                                                    if (content.TotalSize <= 0)
                                                        subNode1.SubItems[(int)ColumnNum.EM_SIZE].Text = "未知";
                                                    else if (content.TotalSize <= 1024)
                                                        subNode1.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0} bytes", content.TotalSize);
                                                    else if (content.TotalSize >= 1024 && content.TotalSize < (1024 * 1024))
                                                        subNode1.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0:0.##} KB", (double)content.TotalSize / 1024);
                                                    else if (content.TotalSize >= (1024 * 1024))
                                                        subNode1.SubItems[(int)ColumnNum.EM_SIZE].Text = String.Format("{0:0.##} MB", (double)content.TotalSize / 1024 / 1024);

                                                    if (content.Status != ProgressStatus.EM_FINISH)
                                                    {
                                                        if (content.CurrentSize > 0)
                                                        {
                                                            long size = content.TotalSize - content.CurrentSize;
                                                            long sec = (long)((size) * ((double)content.TotalTime / (double)content.CurrentSize));

                                                            if (sec < 0)
                                                                subNode1.SubItems[(int)ColumnNum.EM_TIME].Text = "";
                                                            else if (sec < 60)
                                                                subNode1.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}秒", sec);
                                                            else if (sec >= 60 && sec < 3600)	// 1hr
                                                                subNode1.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}分{1}秒", sec / 60, sec % 60);
                                                            else if (sec >= 3600)
                                                                subNode1.SubItems[(int)ColumnNum.EM_TIME].Text = String.Format("{0}小時{1}分", sec / 60 / 60, (sec % 3600) / 60);
                                                        }
                                                    }
                                                    else
                                                        subNode1.SubItems[(int)ColumnNum.EM_TIME].Text = "";

                                                    subNode1.SubItems[(int)ColumnNum.EM_PATH].Text = content.Dest;
                                                    return;
                                                }
                                            }
                                            // The parent was found but the child was not. The scan
                                            // of this task's children stops and the outer loop
                                            // moves on to the next top-level node.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        this.treeListView1.Refresh();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat UpdateTaskView");
            }
        }

        /// <summary>
        /// 從 ListView 移除節點
        /// </summary>
        private void RemoveTreeListNode(Object obj)
        {
            try
            {
                lock (thisLock)
                {
                    // Same lock-then-BeginInvoke pattern as AddTaskView and UpdateTaskView.
                    if (this.treeListView1.InvokeRequired)
                    {
                        RemoveTreeListNodeCallBack c = new RemoveTreeListNodeCallBack(RemoveTreeListNode);
                        this.treeListView1.BeginInvoke(c, obj);
                    }
                    else
                    {
                        // A removed task is taken out of TaskList as well as the tree. Removing
                        // the node takes its content rows out of the tree with it.
                        if (obj is UploadTask)
                        {
                            UploadTask task = (UploadTask)obj;
                            // 移除的任務不再由 AddTaskView 加回
                            TaskList.RemoveAll(delegate(UploadTask t) { return t.ID.Equals(task.ID); });

                            for (int i = 0; i < this.treeListView1.Nodes.Count; i++)
                            {
                                if (((Guid)this.treeListView1.Nodes[i].Tag).Equals(task.ID))
                                {
                                    this.treeListView1.Nodes.Remove(this.treeListView1.Nodes[i]);
                                    return;
                                }
                            }
                        }
                        else if (obj is Content)
                        {
                            Content content = (Content)obj;

                            // Contents are found in the same two ways as in UpdateTaskView. They
                            // stay in ContentList, and only the row is removed.
                            for (int i = 0; i < this.treeListView1.Nodes.Count; i++)
                            {
                                // 父層
                                if (((Guid)this.treeListView1.Nodes[i].Tag).Equals(content.ParentID))
                                {
                                    for (int j = 0; j < this.treeListView1.Nodes[i].Nodes.Count; j++)
                                    {
                                        // Root content
                                        if (((Guid)this.treeListView1.Nodes[i].Nodes[j].Tag).Equals(content.ID))
                                        {
                                            this.treeListView1.Nodes[i].Nodes.Remove(this.treeListView1.Nodes[i].Nodes[j]);
                                            break;
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    for (TreeListNode subNode = (TreeListNode)this.treeListView1.Nodes[i].FirstChild();
                                                     subNode != null;
                                                     subNode = (TreeListNode)subNode.NextSibling())
                                    {
                                        // 第二層
                                        if (((Guid)subNode.Tag).Equals(content.ParentID))
                                        {
                                            for (TreeListNode subNode1 = (TreeListNode)subNode.FirstChild();
                                                              subNode1 != null;
                                                              subNode1 = (TreeListNode)subNode1.NextSibling())
                                            {
                                                // 第三層
                                                if (((Guid)subNode1.Tag).Equals(content.ID))
                                                {
                                                    // The second-level node is reached again by its
                                                    // Index among the task's children, and the match is
                                                    // removed from it.
                                                    this.treeListView1.Nodes[i].Nodes[subNode.Index].Nodes.Remove(subNode1);
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        this.treeListView1.Refresh();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\tat RemoveTreeListNode");
            }
        }
    }
}
