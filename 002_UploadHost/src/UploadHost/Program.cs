/*
 * Runs a background host that uploads packaged content to FTP servers. Main reads Host.ini and
 * FTPList.ini, restores any task and content lists saved under .\Tasks, starts the Transmission
 * listener thread, then calls Flush every 500 ms. Flush saves both lists and moves each UploadTask
 * through its stages: EM_NOTUPLOAD starts CopyThread, EM_COPIED starts CompressThread, and
 * EM_COMPRESSED starts UploadThread workers, at most MaxUploadCount at a time. Workers report each
 * status change through UpdateContent and UpdateTask, which replace the matching entry in the
 * shared list and broadcast a packet to every connected client. A task whose contents all reach
 * EM_FINISH is removed along with its child contents.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using MyLogon;
using MyPacket;
using MyCompress;
using MyFTP;
using MyDBBackup;
using MyTransmission;
using MySecurity;

using IniFunc;

namespace UploadHost
{
    /// <summary>
    /// Holds all host state in static fields shared by the main loop, the listener thread and the
    /// copy, compress and upload worker threads.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Each delegate is invoked directly, so the callback runs synchronously on the worker
        /// thread that invokes it, not on a UI or main thread.
        /// </summary>
        private delegate void RemoveNodeCallBack(object obj);
        private delegate void UpdateTaskCallBack(UploadTask task);
        private delegate void UpdateContentCallBack(Content content);

        /// <summary>
        /// Read once in Main and used only by CopyThread when it creates Database_Backup for
        /// EM_GLOBALDB contents.
        /// </summary>
        public static string DBServer;  //开发服务器
        public static string DBPath;   //备份路径
        public static string DBUser;   //备份帐号
        public static string DBPassword;

        /// <summary>
        /// Built from FTPList.ini with upper-cased section names. UploadThread uses only entries
        /// whose FTPName is exactly equal to the task's Country.
        /// </summary>
        public static List<StructFTPInfo> FTPInfoList;
        /// <summary>
        /// One entry per task ID in the upload stage. It holds that task's upload threads so Flush
        /// can count the live ones against MaxUploadCount.
        /// </summary>
        public static List<StructUpload> UploadList;    //上载列表

        /// <summary>
        /// One TaskTimer per task in the upload stage, raising UploadStatistics for that task.
        /// Flush disposes and removes it when the task finishes.
        /// </summary>
        public static List<TaskTimer> TimerList;

        /// <summary>
        /// TaskList and ContentList are shared by the main loop, the socket handlers and the worker
        /// threads. Adds, removals and serialization take thisLock, but status updates through
        /// UpdateTask and UpdateContent do not.
        /// </summary>
        public static List<UploadTask> TaskList;
        public static List<Content> ContentList;
              
        /// <summary>
        /// Created from the configured port. Main treats a null value after a startup exception as
        /// fatal and rethrows.
        /// </summary>
        public static Transmission host;

        /// <summary>
        /// Per-task cap on concurrent upload threads. Flush checks it before topping up, and
        /// SetUploadThread stops starting threads once a task reaches it.
        /// </summary>
        public static int MaxUploadCount = 3;

        /// <summary>
        /// Guards structural changes to TaskList and ContentList, and their serialization, so a
        /// list is not written to disk or sent to a client while an entry is being added or
        /// removed.
        /// </summary>
        private static object thisLock = new object();

        /// <summary>
        /// Time of the last OldList.DeleteFiles call. Flush compares it against the current time to
        /// purge old archives once a day.
        /// </summary>
        private static DateTime LastTime;
        /// <summary>
        /// Startup runs inside a try block. A failure after host exists is only logged, so the host
        /// still runs with whatever lists were loaded up to that point.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Exits quietly if another process is already running from the same executable
                // path.
                if (IsProcessExist())    //判断程序是否已经启动，防止程序重复启动
                    return;
                
                Log.FileName = "UploadHost.log";
                Log.AddMessage("Start!!!");
                
                // A year-one value makes the first Flush see a gap of at least one day, so old
                // archives are purged on the first pass.
                LastTime = new DateTime(0);

                // The lists are created empty before any file is read, so they are never null even
                // when restoring saved state fails or no state exists.
                TaskList = new List<UploadTask>();
                ContentList = new List<Content>();

                UploadList = new List<StructUpload>();

                TimerList = new List<TaskTimer>();

                #region 读取配置文件
                // A relative path resolves against the current working directory, not the
                // executable's folder. Every Ini call after this reads Host.ini until SetPath is
                // called again.
                IniFunc.Ini.SetPath(@".\Host.ini");

                // Port defaults to 54321 when the BOOT section has no Port key.
                int Port = IniFunc.Ini.ReadInt("BOOT", "Port", 54321);

                string ClientRootDir = IniFunc.Ini.Read("BOOT", "ClientRoot", "");
                string ServerRootDir = IniFunc.Ini.Read("BOOT", "ServerRoot", "");

                // Names are split on commas and not trimmed, so "A, B" yields " B" with a leading
                // space. An empty setting yields one empty name.
                string[] FTPList = IniFunc.Ini.Read("BOOT", "FTPList", "").Split(',');
                string[] ServerList = IniFunc.Ini.Read("BOOT", "ServerList", "").Split(',');  //此处为需补丁的服务器名字，而从不同的位置取出不同服务器的执行档和复制档资料

                DBServer = IniFunc.Ini.Read("BOOT", "DBServer", "");
                DBPath = IniFunc.Ini.Read("BOOT", "DBPath", "");
                DBUser = IniFunc.Ini.Read("BOOT", "DBUser", "");
                DBPassword = IniFunc.Ini.Read("BOOT", "DBPassword", "");

                // host is assigned only after every BOOT value has been read, so an exception up
                // to this point leaves it null and Main rethrows.
                host = new Transmission(Port);
                // Root directories and FTP names are static on Transmission, so they apply to the
                // whole process rather than to this instance.
                Transmission.ClientRootDir = ClientRootDir;
                Transmission.ServerRootDir = ServerRootDir;
                Transmission.DestNameList = FTPList;

                string binPath = string.Empty;
                string resPath = string.Empty;
                ReturnServerList_Packet serverTemp = new ReturnServerList_Packet();
                // The list is created only when none exists, so any entries already present are
                // kept and the configured servers are appended.
                if (Transmission.ServerList == null)
                    Transmission.ServerList = new List<ReturnServerList_Packet>();     //从Host.Ini读取的服务器列表
                // Each name in ServerList is also a section name in Host.ini that supplies that
                // server's BinaryPath and Resource paths.
                foreach (string str in ServerList)
                {
                    binPath = IniFunc.Ini.Read(str, "BinaryPath", "");
                    resPath = IniFunc.Ini.Read(str, "Resource", "");

                    serverTemp.LocalServerName = str;
                    serverTemp.BinaryPath = binPath;
                    serverTemp.ResourcePath = resPath;

                    Transmission.ServerList.Add(serverTemp);  //将所有服务器的名称、执行档绝对路径、资源档绝对路径放在服务器列表中
                }

                // Every Ini call after this reads and writes FTPList.ini instead of Host.ini.
                FTPInfoList = new List<StructFTPInfo>();
                IniFunc.Ini.SetPath(@".\FTPList.ini");
                StructFTPInfo info;
                Security security = new Security();
                foreach (string str in FTPList)
                {
                    // A per-entry try block means one bad FTP section is logged and skipped
                    // without dropping the other servers.
                    try
                    {
                        info = new StructFTPInfo();
                        // Upper-casing the name makes FTPName upper case, so a task's Country must
                        // also be upper case to match in UploadThread.
                        string nameTemp = str.ToUpper();
                        info.IP = Ini.Read(nameTemp, "ServerIP", "");
                        // A section with no ServerIP, including the one produced by an empty
                        // FTPList, is skipped silently.
                        if (string.IsNullOrEmpty(info.IP))
                            continue;

                        info.FTPName = nameTemp;
                        info.User = Ini.Read(nameTemp, "UserName", "");
                        info.Dir = Ini.Read(nameTemp, "Directory", "");
                        // Port defaults to 21. IsPassive defaults to 1, and any non-zero value
                        // counts as passive.
                        info.Port = Ini.ReadInt(nameTemp, "FTPPort", 21);
                        info.IsPassive = Ini.ReadInt(nameTemp, "IsPassive", 1) == 0 ? false : true;

                        info.IsEncrypt = Ini.ReadInt(nameTemp, "IsEncrypt", 0) == 0 ? false : true;
                        // With IsEncrypt set, the stored password is decrypted for use. Otherwise
                        // the plain password is used now and written back encrypted with
                        // IsEncrypt=1, so the next start takes the decrypt branch.
                        if (info.IsEncrypt)
                            info.PWD = security.Decrypt(Ini.Read(nameTemp, "Password", ""));
                        else
                        {
                            info.PWD = Ini.Read(nameTemp, "Password", "");
                            Ini.Write(nameTemp, "Password", security.Encrypt(info.PWD));
                            Ini.Write(nameTemp, "IsEncrypt", "1");
                        }

                        FTPInfoList.Add(info);
                    }
                    catch (Exception e)
                    {
                        Log.AddMessage(e.Message);
                    }
                } 
                #endregion

                #region 读取序列化的列表
                // Restores state saved by a previous run's Flush. Without the .\Tasks folder, both
                // lists stay empty.
                if (Directory.Exists(@".\Tasks"))
                {
                    string taskPath = @".\Tasks\_Tasks.dat";
                    string contPath = @".\Tasks\_Conts.dat";
                    if (File.Exists(taskPath))
                    {
                        // DeserializeList returns null on a read or parse error, and the
                        // empty-list fallback keeps TaskList non-null.
                        List<UploadTask> readTaskList = (List<UploadTask>)DeserializeList(typeof(List<UploadTask>), taskPath) ?? new List<UploadTask>();
                        // Every restored task starts paused, so a reload does not resume transfers
                        // by itself.
                        for (int i = 0; i < readTaskList.Count; i++)
                            readTaskList[i].Paused = true;   //初始化数据不能马上回复下载

                        TaskList = readTaskList;
                        // The loaded file is renamed with a timestamp, so it is kept but never
                        // loaded again. Flush writes a fresh _Tasks.dat.
                        File.Move(taskPath, string.Format(@".\Tasks\{0}_Tasks.dat", DateTime.Now.ToString("MM-dd HHmmssfff")));
                    }
                    if (File.Exists(contPath))
                    {
                        List<Content> readContList = (List<Content>)DeserializeList(typeof(List<Content>), contPath) ?? new List<Content>();
                        for (int i = 0; i < readContList.Count; i++)
                        {
                            // Content that was mid-stage at shutdown is rolled back to the state
                            // before that stage: EM_COPYING becomes EM_NOTUPLOAD, EM_COMPRESSING
                            // becomes EM_COPIED and EM_UPLOADING becomes EM_COMPRESSED. This lets
                            // the workers, which only pick up those earlier states, redo the work.
                            switch (readContList[i].Status)
                            {
                                case ProgressStatus.EM_COPYING:
                                    readContList[i].Status = ProgressStatus.EM_NOTUPLOAD;
                                    break;
                                case ProgressStatus.EM_COMPRESSED:
                                    break;
                                case ProgressStatus.EM_COMPRESSING:
                                    readContList[i].Status = ProgressStatus.EM_COPIED;
                                    break;
                                case ProgressStatus.EM_UPLOADING:
                                    readContList[i].Status = ProgressStatus.EM_COMPRESSED;
                                    break;
                                default:
                                    break;
                            }
                        }

                        ContentList = readContList;
                        // Archived like the task file, so the next start does not restore this
                        // snapshot again.
                        File.Move(contPath, string.Format(@".\Tasks\{0}_Conts.dat", DateTime.Now.ToString("MM-dd HHmmssfff")));
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
                // Without a host there is no listener to start, so the log is flushed and the
                // exception is rethrown to end the process.
                if (host == null)   //设定读取失败，主机无法启动
                {
                    Log.Flush();
                    throw e;
                }
            }

            // The listener runs as a background thread and ends with the process. The foreground
            // loop below keeps the process alive.
            Thread tHost = new Thread(host.Server_Receive);
            tHost.IsBackground = true;
            tHost.Start();

            // Never exits. An exception from Flush is logged, and the loop retries after the next
            // sleep.
            while (true)
            {
                try
                {
                    Flush();
                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    Log.AddMessage(e.Message);
                }
            }
        }

        /// <summary>
        /// Matches processes with the same name and then compares their main module path with this
        /// assembly's path. A copy of the program in another folder does not count as already
        /// running.
        /// </summary>
        private static bool IsProcessExist()
        {
            bool result = false;
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processArray = Process.GetProcessesByName(currentProcess.ProcessName);
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            foreach (Process p in processArray)
            {
                // The current process appears in the name lookup too, so its own ID must be
                // excluded.
                if (p.Id != currentProcess.Id && p.MainModule.FileName == assemblyLocation)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs one pass of the scheduler on the main thread. It flushes the log, purges old
        /// archives daily, saves both lists, completes finished tasks and starts the next stage for
        /// the rest. Exceptions propagate to the loop in Main.
        /// </summary>
        private static void Flush()
        {
            try
            {
                Log.Flush();
                //每天删除一次旧的压缩档
                if ((DateTime.Now - LastTime).TotalDays >= 1)
                {
                    OldList.DeleteFiles();
                    LastTime = DateTime.Now;
                }

                // With no tasks left, any saved files are archived under a timestamped name so a
                // restart does not restore a finished workload. The pass then ends early.
                if (TaskList.Count == 0)
                {
                    if (File.Exists(@".\Tasks\_Tasks.dat"))
                        File.Move(@".\Tasks\_Tasks.dat", string.Format(@".\Tasks\{0}_Tasks.dat", DateTime.Now.ToString("MM-dd HHmmssfff")));
                    if (File.Exists(@".\Tasks\_Conts.dat"))
                        File.Move(@".\Tasks\_Conts.dat", string.Format(@".\Tasks\{0}_Conts.dat", DateTime.Now.ToString("MM-dd HHmmssfff")));
                    return;
                }
                // Both lists are saved under thisLock on every pass, so the files on disk are at
                // most one pass behind memory.
                lock (thisLock)
                {
                    SerializeList(typeof(List<UploadTask>), TaskList);
                    SerializeList(typeof(List<Content>), ContentList);
                }

                for (int i = 0; i < TaskList.Count; i++)
                {
                    UploadTask task = TaskList[i];
                    // Counts only contents that exist in ContentList with EM_FINISH. An ID with no
                    // matching content is skipped and never counts as finished.
                    int finishCount = 0;
                    foreach (Guid id in task.ContentList)
                    {
                        Content content = ContentList.Find(delegate(Content c) { return c.ID.Equals(id); });
                        if (content == null)
                            continue;

                        if (content.Status == ProgressStatus.EM_FINISH)
                            finishCount++;
                    }

                    TaskList[i].FinishCount = finishCount;

                    // A task with an empty ContentList matches here at once (0 == 0) and is
                    // finished on its first pass.
                    if (finishCount == task.ContentList.Count)
                    {
                        TaskList[i].Status = ProgressStatus.EM_FINISH;
                        UpdateTask(TaskList[i]);
                        string str = string.Format("Task: {0} Finish!!!", TaskList[i].TaskName);
                        Log.AddMessage(str);
                        int index = TimerList.FindIndex(delegate(TaskTimer t) { return t.ID.Equals(TaskList[i].ID); });
                        if (index >= 0)
                        {
                            TimerList[index].Dispose();
                            TimerList.RemoveAt(index);
                        }
                        // Child contents are removed with j-- after each removal, so the entry
                        // that slides into slot j is still checked. i-- then does the same for
                        // TaskList after the task itself is removed and clients are told to drop
                        // it.
                        lock (thisLock)
                        {
                            for (int j = 0; j < ContentList.Count; j++)
                            {
                                Content c = ContentList[j];
                                if (c.ParentID.Equals(TaskList[i].ID))
                                {
                                    ContentList.Remove(c);
                                    j--;
                                }
                            }
                            RemoveNode(TaskList[i]);
                            TaskList.RemoveAt(i);
                            i--;
                        }
                        continue;
                    }

                    // Only three task states start work. EM_COPYING and EM_COMPRESSING wait until
                    // their worker sets EM_COPIED or EM_COMPRESSED, and every other state is left
                    // alone.
                    switch (task.Status)
                    {
                        case ProgressStatus.EM_NOTUPLOAD:
                            Log.AddMessage(string.Format("{0} Start to copy{1}", task.TaskName, "\r\n"));
                            Thread tCopy = new Thread(CopyThread);
                            tCopy.IsBackground = true;
                            // Worker threads are named after the task ID so they can be identified
                            // in a debugger.
                            tCopy.Name = task.ID.ToString();
                            tCopy.Start(task);
                            // The task is marked EM_COPYING right after the thread starts, so the
                            // next pass does not start a second copy thread for it.
                            task.Status = ProgressStatus.EM_COPYING;
                            TaskList[i] = task;
                            break;
                        case ProgressStatus.EM_COPIED:
                            Log.AddMessage(string.Format("{0} Start to compress{1}", task.TaskName, "\r\n"));
                            Thread tCompress = new Thread(CompressThread);
                            tCompress.IsBackground = true;
                            tCompress.Name = task.ID.ToString();
                            tCompress.Start(task);
                            task.Status = ProgressStatus.EM_COMPRESSING;
                            TaskList[i] = task;
                            break;
                        case ProgressStatus.EM_COMPRESSED:
                            // On the first pass in the upload stage, the task gets an empty upload
                            // entry and a TaskTimer wired to UploadTaskStatistics. Later passes
                            // reuse both.
                            int uploadIndex = UploadList.FindIndex(delegate(StructUpload u) { return u.ID.Equals(task.ID); });
                            if (uploadIndex < 0)
                            {
                                StructUpload newUpload = new StructUpload();
                                newUpload.ID = task.ID;
                                newUpload.ThreadList = new List<Thread>();
                                UploadList.Add(newUpload);
                                uploadIndex = UploadList.Count - 1;
                                TaskTimer timer = new TaskTimer(task.ID);
                                timer.UploadStatistics += new UploadStatisticsEventHandler(UploadTaskStatistics);
                                TimerList.Add(timer);
                            }
                            StructUpload upload = UploadList[uploadIndex];
                            // Finished threads are dropped before counting. For example, with
                            // MaxUploadCount 3 and one live thread, SetUploadThread may start two
                            // more for contents still at EM_COMPRESSED.
                            upload.ThreadList.RemoveAll(delegate(Thread t) { return !t.IsAlive; });
                            if (upload.ThreadList.Count < MaxUploadCount)
                                UploadList[uploadIndex] = SetUploadThread(task, upload);
                            break;
                        default:
                            break;
                    }

                    Log.Flush();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Copies one named file from srcPath to destPath and creates destPath if needed. File.Copy
        /// is called without overwrite, so an existing target throws. A missing source folder is
        /// logged and raised as a plain Exception, which the caller turns into a copy error.
        /// </summary>
        private static void CopyByFileName(string srcPath, string destPath, string fileName)
        {
            try
            {
                if (Directory.Exists(srcPath))
                {
                    string fullName = Path.Combine(srcPath, fileName);
                    string destName = Path.Combine(destPath, fileName);
                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);

                    File.Copy(fullName, destName);
                }
                else
                {
                    Log.AddMessage(string.Format("{0} doesn't exist!", srcPath));
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

         /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="source">源文件夹</param>
        /// <param name="target">目标文件夹</param>
        private static void CopyDirectory(string source, string target, string searchPattern, bool accessSubDir)
        {
            // Copies files matching searchPattern from source into target and recurses into every
            // subfolder when accessSubDir is set. The same pattern applies at every level, and
            // existing files are overwritten. A missing source folder is logged and thrown.
            try
            {
                if (Directory.Exists(source))
                {
                    if (!Directory.Exists(target))
                        Directory.CreateDirectory(target);
                    DirectoryInfo dir = new DirectoryInfo(source);
                    foreach (FileInfo file in dir.GetFiles(searchPattern))
                    {
                        file.CopyTo(Path.Combine(target, file.Name),true);
                    }
                    if (accessSubDir)
                    {
                        foreach (DirectoryInfo subDir in dir.GetDirectories())
                        {
                            // CreateDirectory returns the existing folder if it is already there,
                            // so re-running a copy into the same target does not fail here.
                            DirectoryInfo newDir = Directory.CreateDirectory(Path.Combine(target, subDir.Name));
                            CopyDirectory(subDir.FullName, newDir.FullName, searchPattern, accessSubDir);
                        }
                    }
                    dir = null;
                }
                else
                {
                    Log.AddMessage(string.Format("{0} doesn't exist!", source));
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Worker for the copy stage of one task, started by Flush. It copies every content still
        /// at EM_NOTUPLOAD according to its Type and reports each status change. When done, it sets
        /// the task to EM_COPIED with CopyCount equal to the number of contents handled
        /// successfully. The task advances even if some contents failed.
        /// </summary>
        private static void CopyThread(object data)
        {
            try
            {
                int count = 0;
                UploadTask taskTemp = (UploadTask)data;
                UpdateTaskCallBack taskCallBack = new UpdateTaskCallBack(UpdateTask);
                UpdateContentCallBack contentCallBack = new UpdateContentCallBack(UpdateContent);

                using (UserLogon user = new UserLogon())   //因Binary档需要读取共享資料夹2——集中储存的解压缩档；Rsource需要从共享资料夹2的二进位档目录中文件的指定数量（根据Resource中数据变化取值，如battle/3446）解压缩档的文件

                {   
                    // Contents are looked up by ID in the shared ContentList, so status changes
                    // made here are visible to Flush and the other handlers through the same list.
                    for (int i = 0; i < taskTemp.ContentList.Count; i++)
                    {
                        Content content = ContentList.Find(delegate(Content c) { return c.ID.Equals(taskTemp.ContentList[i]); });
                        if (content == null)
                            continue;

                        try
                        {
                            // Only untouched contents are copied. After a restart, contents rolled
                            // back to EM_NOTUPLOAD are redone, and contents already copied are
                            // left alone.
                            if (content.Status != ProgressStatus.EM_NOTUPLOAD)
                                continue;

                            switch (content.Type)
                            {
                                // The database is backed up first, then the backup file is copied
                                // into Dest without overwrite. If the backup throws, fileName
                                // stays empty, File.Exists fails, and the content stays at
                                // EM_DBBACKUP_ERROR without being copied.
                                case ContentType.EM_GLOBALDB:
                                    string fileName = "";
                                    try
                                    {
                                        Database_Backup db = new Database_Backup(DBServer, DBUser, DBPassword);
                                        fileName = db.BackupDatabase(DBPath, content.Source, taskTemp.Country);
                                        Log.AddMessage(string.Format("{0} Backup {1}", taskTemp.TaskName, Path.GetFileName(fileName)));
                                    }
                                    catch (Exception e)
                                    {
                                        content.Status = ProgressStatus.EM_DBBACKUP_ERROR;
                                        contentCallBack(content);
                                        Log.AddMessage(e.Message);
                                    }
                                    if (File.Exists(fileName))
                                    {
                                        if (!Directory.Exists(content.Dest))
                                            Directory.CreateDirectory(content.Dest);
                                        content.Status = ProgressStatus.EM_COPYING;
                                        contentCallBack(content);
                                        Console.WriteLine(string.Format("Copying {0}", fileName));
                                        File.Copy(fileName, Path.Combine(content.Dest, Path.GetFileName(fileName)));
                                        count ++;
                                        content.Status = ProgressStatus.EM_COPIED;
                                        contentCallBack(content);
                                        Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, Path.Combine(content.Dest, Path.GetFileName(fileName))));
                                    }
                                    break;
                                // Copies every .exe in the top level of Source into Dest,
                                // overwriting existing files. A .pdb file with the same base name
                                // is copied too when it exists. A missing Source marks the content
                                // EM_COPY_ERROR.
                                case ContentType.EM_BINARY:
                                    if (Directory.Exists(content.Source))
                                    {
                                        if (!Directory.Exists(content.Dest))
                                            Directory.CreateDirectory(content.Dest);
                                        content.Status = ProgressStatus.EM_COPYING;
                                        contentCallBack(content);
                                        Console.WriteLine("Copying Binary");
                                        foreach (string path in Directory.GetFiles(content.Source, "*.exe"))
                                        {
                                            string file = Path.GetFileName(path);
                                            string newPath = Path.Combine(content.Dest, file);
                                            File.Copy(path, newPath, true);
                                            Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, newPath));

                                            // ChangeExtension swaps only the extension, so a file
                                            // named server.exe looks for server.pdb in the same
                                            // folder.
                                            string pdb = Path.ChangeExtension(path, "pdb");
                                            newPath = Path.Combine(content.Dest, Path.GetFileName(pdb));
                                            if (File.Exists(pdb))
                                                File.Copy(pdb, newPath, true);
                                        }
                                        count++;
                                        content.Status = ProgressStatus.EM_COPIED;
                                        contentCallBack(content);
                                    }
                                    else
                                    {
                                        Log.AddMessage(string.Format("{0} doesn't exist!", content.Source));
                                        content.Status = ProgressStatus.EM_COPY_ERROR;
                                        contentCallBack(content);
                                    }
                                    break;
                                // A resource content is a group. Each ID in SubList names a child
                                // content whose Type selects one fixed .fdb file or, for EM_WDB,
                                // the whole Source tree.
                                case ContentType.EM_RESOURCE:
                                    content.Status = ProgressStatus.EM_COPYING;
                                    contentCallBack(content);
                                    Console.WriteLine("Copying Resource");
                                    Content subContent = null;
                                    int doneCount = 0;
                                    // Each child has its own try block, so one failure marks the
                                    // child and the parent EM_COPY_ERROR while the remaining
                                    // children are still attempted.
                                    for (int j = 0; j < content.SubList.Count; j++)
                                    {
                                        try
                                        {
                                            subContent = ContentList.Find(delegate(Content c) { return c.ID.Equals(content.SubList[j]); });
                                            if (subContent == null)
                                                continue;

                                            subContent.Status = ProgressStatus.EM_COPYING;
                                            contentCallBack(subContent);

                                            switch (subContent.Type)
                                            {
                                                case ContentType.EM_DATAFDB:
                                                    CopyByFileName(subContent.Source, subContent.Dest, "data.fdb");
                                                    subContent.Status = ProgressStatus.EM_COPIED;
                                                    Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, subContent.Dest));
                                                    break;
                                                case ContentType.EM_LUAFDB:
                                                    CopyByFileName(subContent.Source, subContent.Dest, "LUAScript.fdb");
                                                    subContent.Status = ProgressStatus.EM_COPIED;
                                                    Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, subContent.Dest));
                                                    break;
                                                case ContentType.EM_MODELFDB:
                                                    CopyByFileName(subContent.Source, subContent.Dest, "model.fdb");
                                                    subContent.Status = ProgressStatus.EM_COPIED;
                                                    Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, subContent.Dest));
                                                    break;
                                                case ContentType.EM_WDB:
                                                    if (Directory.Exists(subContent.Source))
                                                    {
                                                        CopyDirectory(subContent.Source, subContent.Dest, "*.*", true);
                                                        subContent.Status = ProgressStatus.EM_COPIED;
                                                        Log.AddMessage(string.Format("{0} Copied {1}", taskTemp.TaskName, subContent.Dest));
                                                    }
                                                    else
                                                    {
                                                        Log.AddMessage(string.Format("{0} doesn't exist!", subContent.Source));
                                                        // A missing EM_WDB source skips this child's update
                                                        // and count, so doneCount stays short and the parent
                                                        // cannot become EM_COPIED.
                                                        continue;
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                            contentCallBack(subContent);
                                            if (subContent.Status == ProgressStatus.EM_COPIED)
                                                doneCount++;
                                        }
                                        catch
                                        {
                                            subContent.Status = ProgressStatus.EM_COPY_ERROR;
                                            contentCallBack(subContent);
                                            content.Status = ProgressStatus.EM_COPY_ERROR;
                                            contentCallBack(content);
                                            
                                        }
                                    }
                                    // The parent becomes EM_COPIED only if every child did. For
                                    // example, three children with one failure gives doneCount 2 ≠
                                    // 3, and the parent keeps the EM_COPY_ERROR set in the catch.
                                    if (doneCount == content.SubList.Count)
                                    {
                                        count++;
                                        content.Status = ProgressStatus.EM_COPIED;
                                        contentCallBack(content);
                                    }
                                    break;
                                // Types with no copy step, including the client packages, are
                                // marked EM_NOTCOPY and counted. CompressThread accepts that state
                                // the same as EM_COPIED.
                                default:
                                    count++;
                                    content.Status = ProgressStatus.EM_NOTCOPY;
                                    contentCallBack(content);   //更新任务列表的动态显示
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            content.Status = ProgressStatus.EM_COPY_ERROR;
                            Log.AddMessage(e.Message + string.Format("\r\nAt {0} Copy Error",content.Source));
                        }
                    }
                    // Set after all contents were tried, whatever their outcome. The next Flush
                    // sees EM_COPIED and starts compression.
                    taskTemp.Status = ProgressStatus.EM_COPIED;
                    taskTemp.CopyCount = count;
                    taskCallBack(taskTemp);
                }
            }
            catch (Exception ex)
            {
                Log.AddMessage(ex.Message + string.Format("\r\nAt Copy Thread Error"));
            }
        }

        /// <summary>
        /// Worker for the compress stage, started by Flush once the task is EM_COPIED. It packs
        /// each content at EM_COPIED or EM_NOTCOPY, adds the resulting size to both the content and
        /// the task, and sets the task to EM_COMPRESSED with CompressCount equal to the number of
        /// contents packed.
        /// </summary>
        private static void CompressThread(object data)
        {
            try {
                int count = 0;
                string destFolder = "";
                UploadTask taskTemp = (UploadTask)data;
                UpdateTaskCallBack taskCallBack = new UpdateTaskCallBack(UpdateTask);
                UpdateContentCallBack contentCallBack = new UpdateContentCallBack(UpdateContent);
                using (UserLogon user = new UserLogon())
                {
                    for (int i = 0; i < taskTemp.ContentList.Count; i++)
                    {
                        Content content = ContentList.Find(delegate(Content c) { return c.ID.Equals(taskTemp.ContentList[i]); });
                        if (content == null)
                            continue;

                        try
                        {
                            if ((content.Status != ProgressStatus.EM_COPIED)&&(content.Status != ProgressStatus.EM_NOTCOPY))
                                continue;

                            content.Status = ProgressStatus.EM_COMPRESSING;
                            contentCallBack(content);

                            Console.WriteLine(string.Format("Compressing {0}", content.Dest));

                            switch (content.Type)
                            {
                                // Client and other packages are compressed from Source into Dest.
                                // The size is taken from the whole Dest folder, and that folder is
                                // recorded in OldList so the daily purge can later remove its
                                // archives.
                                case ContentType.EM_FULLCLIENT:    //直接在原地压缩
                                case ContentType.EM_SLIMCLIENT:
                                case ContentType.EM_CLIENTPATCH:
                                case ContentType.EM_OTHER:
                                    Compress cc = new Compress(content.Source, content.Dest, "", false);
                                    cc.CheckDir_Compress();
                                    content.TotalSize = Compress.CalculateDirectorySize(new DirectoryInfo(content.Dest));
                                    taskTemp.TotalSize += content.TotalSize;

                                    content.Status = ProgressStatus.EM_COMPRESSED;
                                    contentCallBack(content);
                                    count++;
                                    OldList.AddFiles(content.Dest);         //将所有本次生成的压缩档作为（根据保存期限判断哪些文件应该删除的）旧压缩档的备用资料
                                    Log.AddMessage(string.Format("{0} Compressed {1}", taskTemp.TaskName, content.Dest));
                                    break;
                                case ContentType.EM_GLOBALDB:
                                    // The database folder at Dest is packed into its parent
                                    // folder, and the size is read from the file path
                                    // CheckDir_Compress returns. Dest is then rewritten to the
                                    // archive: for X\Pack\Database the parent is X\Pack\ and the
                                    // new Dest is X\Pack\Database.zip.
                                    Compress c = new Compress(content.Dest, content.Dest.Substring(0, content.Dest.LastIndexOf('\\') + 1), "Database", true);
                                    destFolder = c.CheckDir_Compress();
                                    FileInfo fi = new FileInfo(destFolder);
                                    
                                    content.TotalSize = fi.Length;
                                    taskTemp.TotalSize += fi.Length;
                        
                                    content.Status = ProgressStatus.EM_COMPRESSED;
                                    content.Dest = content.Dest.TrimEnd('\\') + ".zip";
                   
                                    contentCallBack(content);
                                    count++;
                                    Log.AddMessage(string.Format("{0} Compressed {1}", taskTemp.TaskName, content.Dest));
                                    break;
                                case ContentType.EM_BINARY:
                                    // Same scheme as the database case. The binary folder is
                                    // packed beside itself, and Dest becomes that folder's path
                                    // plus .zip.
                                    Compress cBinary = new Compress(content.Dest, content.Dest.Substring(0, content.Dest.LastIndexOf('\\') + 1), "Binary", true);
                                    destFolder = cBinary.CheckDir_Compress();
                                    FileInfo fiB = new FileInfo(destFolder);
                                    
                                    content.TotalSize = fiB.Length;
                                    taskTemp.TotalSize += fiB.Length;
                        
                                    content.Status = ProgressStatus.EM_COMPRESSED;
                                    content.Dest = content.Dest.TrimEnd('\\') + ".zip";
                   
                                    contentCallBack(content);
                                    count++;
                                    Log.AddMessage(string.Format("{0} Compressed {1}", taskTemp.TaskName, content.Dest));
                                    break;
                                case ContentType.EM_RESOURCE:
                                    bool isSplit = false;

                                    Compress cResource = null;
                                    // At 400 MB or more, the Resource folder is packed in split
                                    // mode and Dest stays a folder. Below that, Dest becomes
                                    // Resource.zip. The parent comes from the last \Resource in
                                    // the path: X\Pack\Resource gives X\Pack\.
                                    if (Compress.CalculateDirectorySize(new DirectoryInfo(content.Dest)) >= 419430400) //400M = 400*1024*1024
                                    {
                                        cResource = new Compress(content.Dest, content.Dest.Substring(0, content.Dest.LastIndexOf(@"\Resource") + 1), "Resource",false);
                                        isSplit = true;
                                    }
                                    else
                                    {
                                        cResource = new Compress(content.Dest, content.Dest.Substring(0, content.Dest.LastIndexOf(@"\Resource") + 1), "Resource", true);
                                    }
                                    cResource.CheckDir_Compress();
                                    // Once packed, the children are no longer separate items. They
                                    // are removed from ContentList under thisLock, clients are
                                    // told to drop them, and SubList is cleared so the resource
                                    // uploads as a single content.
                                    foreach (Guid id in content.SubList)
                                    {
                                        Content temp = ContentList.Find(delegate(Content c) { return c.ID.Equals(id); });
                                        if (temp != null)
                                        {
                                            lock (thisLock)
                                                ContentList.Remove(temp);
                                            RemoveNodeCallBack removeCallBack = new RemoveNodeCallBack(RemoveNode);
                                            removeCallBack(temp);
                                        }
                                    }
                                    content.SubList.Clear();
                                    if (!isSplit)
                                    {
                                        content.Dest = content.Dest.TrimEnd('\\') + ".zip";
                                        FileInfo fif = new FileInfo(content.Dest);
                                        content.TotalSize = fif.Length;
                                        taskTemp.TotalSize += fif.Length;
                                    }
                                    else
                                    {
                                        // In split mode, the size comes from the Dest folder, and
                                        // every .rar file in the parent folder whose path contains
                                        // Resource is recorded in OldList for the daily purge.
                                        content.TotalSize = Compress.CalculateDirectorySize(new DirectoryInfo(content.Dest));
                                        taskTemp.TotalSize += content.TotalSize;
                                        foreach (string str in Directory.GetFiles(content.Dest.Substring(0, content.Dest.LastIndexOf(@"\Resource") + 1), "*.rar"))  //将那些原本在同一HostUploadFile名称下的资料放入旧的压缩档的备用清单，留待到期删除
                                        {
                                            if (str.Contains("Resource"))
                                                OldList.AddFiles(str);
                                        }
                                    }

                                    content.Status = ProgressStatus.EM_COMPRESSED;
                                    contentCallBack(content);
                                    count++;
                                    Log.AddMessage(string.Format("{0} Compressed {1}", taskTemp.TaskName, content.Dest));
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.AddMessage(e.Message + string.Format("\r\nAt {0} Compress Error",content.Source));
                            content.Status = ProgressStatus.EM_COMPRESS_ERROR;
                            contentCallBack(content);
                        }
                    }
                }
                taskTemp.Status = ProgressStatus.EM_COMPRESSED;
                taskTemp.CompressCount = count;
                taskCallBack(taskTemp);
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message + string.Format("\r\nAt Compress Thread Error"));
            }
        }

        /// <summary>
        /// Starts one UploadThread for each of the task's contents still at EM_COMPRESSED and stops
        /// as soon as the thread list reaches MaxUploadCount. Each thread is named after its
        /// content's Dest and receives the task and content as an object array. The updated upload
        /// entry is returned for Flush to store.
        /// </summary>
        private static StructUpload SetUploadThread(UploadTask task, StructUpload upload)
        {
            Content content = null;
            foreach (Guid id in task.ContentList)
            {
                try
                {
                    content = ContentList.Find(delegate(Content c) { return c.ID.Equals(id); });
                    if (content == null)
                        continue;

                    if (content.Status == ProgressStatus.EM_COMPRESSED)
                    {
                        Thread tUpload = new Thread(UploadThread);
                        tUpload.IsBackground = true;
                        tUpload.Name = content.Dest;
                        tUpload.Start(new object[] { task, content });
                        upload.ThreadList.Add(tUpload);

                        if (upload.ThreadList.Count >= MaxUploadCount)
                            return upload;
                    }
                }
                catch (Exception e)
                {
                    Log.AddMessage(e.Message + string.Format("\r\nAt SetUploadThread Error\r\n{0}", content.Dest));
                }
            }

            return upload;
        }

        /// <summary>
        /// Uploads one content to every FTP entry whose name equals the task's Country. It sets the
        /// content to EM_UPLOADING first, so later Flush passes do not start it again, picks a
        /// remote folder by Type, and sends either every file in a folder or a single archive file.
        /// </summary>
        private static void UploadThread(object data)
        {
            try
            {
                object[] args = (object[])data;
                UploadTask uploadTask = (UploadTask)args[0];
                Content uploadContent = (Content)args[1];
                string remote = "";
                bool isFtpNameCorrect = false;
                UpdateContentCallBack contentCallBack = new UpdateContentCallBack(UpdateContent);
                uploadContent.Status = ProgressStatus.EM_UPLOADING;
                contentCallBack(uploadContent);
                foreach (StructFTPInfo ftp in FTPInfoList)
                {
                    try
                    {
                        // The comparison is exact and case-sensitive against the upper-cased names
                        // built in Main.
                        if (!ftp.FTPName.Equals(uploadTask.Country))
                            continue;
                        isFtpNameCorrect = true;
                        FTP fc = new FTP(uploadContent.ID, ftp.IP, ftp.User, ftp.PWD, ftp.Dir, ftp.Port, ftp.IsPassive ? 1 : 0);

                        switch (uploadContent.Type)
                        {
                            case ContentType.EM_CLIENTPATCH:
                                remote = "Client_Patch";
                                break;
                            case ContentType.EM_FULLCLIENT:
                                remote = "Full Client";
                                break;
                            case ContentType.EM_SLIMCLIENT:
                                remote = "Slim Client";
                                break;
                            case ContentType.EM_OTHER:
                                // Other packages go to a remote folder named after the last
                                // segment of Dest. For example, X\Pack\Tools uploads into Tools.
                                remote = uploadContent.Dest.Substring(uploadContent.Dest.LastIndexOf('\\') + 1);
                                break;
                            case ContentType.EM_GLOBALDB:
                            case ContentType.EM_BINARY:
                            case ContentType.EM_RESOURCE:
                                remote = "Server_Patch";
                                break;
                        }
                        if (Directory.Exists(uploadContent.Dest))
                        {
                            string[] files;
                            // A split resource keeps Dest as the Resource folder, and the files
                            // sent are those in its parent, cut at the last backslash:
                            // X\Pack\Resource sends the files in X\Pack, which hold the split
                            // archive parts.
                            if (uploadContent.Type != ContentType.EM_RESOURCE)
                                files = Directory.GetFiles(uploadContent.Dest);
                            else
                                files = Directory.GetFiles(uploadContent.Dest.Substring(0, uploadContent.Dest.LastIndexOf('\\')));

                            foreach (string path in files)
                            {
                                Log.AddMessage(string.Format("{0} Uploading {1}", uploadTask.TaskName, path));
                                fc.Upload(remote, path);
                                Log.AddMessage(string.Format("{0} has been uploaded!", uploadContent.Dest));
                            }
                        }
                        else if (File.Exists(uploadContent.Dest))
                        {
                            Log.AddMessage(string.Format("{0} Uploading {1}", uploadTask.TaskName, uploadContent.Dest));
                            fc.Upload(remote, uploadContent.Dest);
                            Log.AddMessage(string.Format("{0} has been uploaded!", uploadContent.Dest));
                        }
                        else
                        {
                            // When Dest is neither a folder nor a file, the content is marked
                            // EM_UPLOAD_ERROR and the thread ends without trying any remaining FTP
                            // entries.
                            uploadContent.Status = ProgressStatus.EM_UPLOAD_ERROR;
                            Log.AddMessage(string.Format("{0} doesn't exist!", uploadContent.Dest));
                            return;
                        }

                        // The entry is fetched again by ID so the broadcast carries whatever state
                        // ContentList now holds after the upload.
                        if (uploadContent.Status != ProgressStatus.EM_UPLOAD_ERROR)
                            uploadContent = ContentList.Find(delegate(Content c) { return c.ID.Equals(uploadContent.ID); });
                        if (uploadContent != null)
                            contentCallBack(uploadContent);
                    }
                    catch (Exception e)
                    {
                        uploadContent = ContentList.Find(delegate(Content c) { return c.ID.Equals(uploadContent.ID); });
                        if (uploadContent != null)
                        {
                            uploadContent.Status = ProgressStatus.EM_UPLOAD_ERROR;
                            contentCallBack(uploadContent);
                        }
                        Log.AddMessage(e.Message + string.Format("\r\nAt UploadThread Error\r\n{0}", uploadContent.Dest));
                    }
                }

                // With no FTP entry for the Country, nothing is sent, and the content stays at
                // EM_UPLOADING, which Flush does not restart.
                if (!isFtpNameCorrect)
                {
                    Log.AddMessage(string.Format("There is not the information of {0} FTP server!", uploadTask.Country));
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message + string.Format("\r\nAt UploadThread Error"));
            }
        }

        /// <summary>
        /// 将任务列表序列化后存储到本地目录
        /// </summary>
        public static void SerializeList(Type type, object obj)
        {
            // Writes a list as XML to a fixed file in .\Tasks, creating the folder if needed. The
            // serializer is built from the object's runtime type, while the type argument only
            // chooses the file name. FileMode.Create replaces the previous snapshot. Any other
            // type leaves the path empty, and the resulting exception is logged.
            try
            {
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(obj.GetType());
                string filePath = string.Empty;
                if (!Directory.Exists(@".\Tasks"))
                    Directory.CreateDirectory(@".\Tasks");
                if (type == typeof(List<UploadTask>))
                    filePath = @".\Tasks\_Tasks.dat";
                else if (type == typeof(List<Content>))
                    filePath = @".\Tasks\_Conts.dat";

                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    ser.Serialize(fs, obj);
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
        }

        /// <param name="type">反序列化对象类型</param>
        /// <param name="filePath">列表文件路径</param>
        public static object DeserializeList(Type type, string filePath)
        {
            // Returns null when the file is missing or cannot be read or parsed, after logging the
            // error. Callers must supply their own empty-list fallback.
            try
            {
                if (!File.Exists(filePath))
                    return null;
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(type);
                    return ser.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends a snapshot of every task, then every content, to one client socket, followed by
        /// FinishAddNodes_Packet. The finish packet is sent only when at least one node was sent.
        /// Holding thisLock keeps the lists from changing mid-snapshot.
        /// </summary>
        public static void ReturnAllTask(Socket socket)
        {
            try
            {
                lock (thisLock)
                {
                    bool isOne = false;
                    for (int i = 0; i < TaskList.Count; i++)
                    {
                        UploadTask task = TaskList[i];
                        AddTask_Packet ap = new AddTask_Packet();
                        ap.Task = task;
                        host.Send(socket, Transmission.SerializeObject(ap));
                        isOne = true;
                    }
                    for (int i = 0; i < ContentList.Count; i++)
                    {
                        Content content = ContentList[i];
                        AddContent_Packet ac = new AddContent_Packet();
                        ac.content = content;
                        host.Send(socket, Transmission.SerializeObject(ac));
                        if (!isOne)
                            isOne = true;
                    }
                    if (isOne)
                    {
                        FinishAddNodes_Packet fp = new FinishAddNodes_Packet();
                        
                        host.Send(socket, Transmission.SerializeObject(fp));
                    }
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message + "\tat ReturnAllTask");
            }
        }

        /// <summary>
        /// Broadcasts one task to all clients, together with its contents: those whose ParentID is
        /// the task and those whose parent content belongs to the task, two levels deep. It ends
        /// with FinishAddNodes_Packet when anything was sent.
        /// </summary>
        public static void UpdateNewTask(Guid id)
        {
            try
            {
                lock (thisLock)
                {
                    bool isOne = false;
                    for (int i = 0; i < TaskList.Count; i++)
                    {
                        UploadTask task = TaskList[i];
                        if (task.ID.Equals(id))
                        {
                            AddTask_Packet ap = new AddTask_Packet();
                            ap.Task = task;
                            host.SendAll(Transmission.SerializeObject(ap));
                            isOne = true;
                        }
                    }
                    for (int i = 0; i < ContentList.Count; i++)
                    {
                        Content content = ContentList[i];
                        // For each content, the Exists check scans the whole list to find a parent
                        // content that belongs to the task, so the pass is quadratic in the number
                        // of contents.
                        if (content.ParentID.Equals(id) || ContentList.Exists(delegate(Content c) { return c.ID.Equals(content.ParentID) && c.ParentID.Equals(id); }))
                        {
                            AddContent_Packet ac = new AddContent_Packet();
                            ac.content = content;
                            host.SendAll(Transmission.SerializeObject(ac));
                            if (!isOne)
                                isOne = true;
                        }
                    }
                    if (isOne)
                    {
                        FinishAddNodes_Packet fp = new FinishAddNodes_Packet();
                        host.SendAll(Transmission.SerializeObject(fp));
                    }
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message + "\tat ReturnAllTask");
            }
        }

        /// <summary>
        /// 通过socket回传新增节点信息
        /// </summary>
        /// <param name="obj"></param>
        public static void AddNewContent(object obj)
        {
            // Adds a content received as an object to ContentList under thisLock. A null object is
            // ignored, and a wrong type throws to the caller.
            try
            {
                if (obj == null)
                    return;

                Content content = (Content)obj;
                if (ContentList != null)
                {
                    lock (thisLock)
                    {
                        ContentList.Add(content);
                        Console.WriteLine(string.Format("{0}\tNew Content : {1}", DateTime.Now.ToString("MM-dd hh:mm:ss"), content.Source));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds an UploadTask from a NewTask_Packet, adopts the packet's content ID list, adds
        /// the task under thisLock, and broadcasts it with UpdateNewTask. UpdateNewTask takes the
        /// same lock again, which works because a C# lock is re-entrant on the same thread.
        /// </summary>
        public static void AddNewTask(object obj)
        {
            try
            {
                if (obj == null)
                    return;

                NewTask_Packet np = (NewTask_Packet)obj;
                if (TaskList != null)
                {
                    UploadTask task = new UploadTask(np.ID, np.TaskName, np.Country, np.RemoteFolder, 0);
                    task.ContentList = np.ContentList;
                    lock (thisLock)
                    {
                        TaskList.Add(task);
                        UpdateNewTask(task.ID);
                        Console.WriteLine(string.Format("{0}\tNew Task : {1}", DateTime.Now.ToString("MM-dd hh:mm:ss"), task.TaskName));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Replaces the task with the same ID in TaskList and broadcasts UpdateTaskView_Packet.
        /// When no ID matches, nothing is stored or sent. Errors are logged, not thrown, so a
        /// failed send never stops a worker.
        /// </summary>
        private static void UpdateTask(UploadTask task)
        {
            try
            {
                for (int i = 0; i < TaskList.Count; i++)
                {
                    if (TaskList[i].ID.Equals(task.ID))
                    {
                        TaskList[i] = task;
                        host.SendAll(Transmission.SerializeObject(new UpdateTaskView_Packet(task)));
                    }
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Same pattern as UpdateTask for contents. This is the single point through which workers
        /// publish content status to the list and to clients.
        /// </summary>
        private static void UpdateContent(Content content)
        {
            
            try
            {
                for (int i = 0; i < ContentList.Count; i++)
                {
                    if (ContentList[i].ID.Equals(content.ID))
                    {
                        ContentList[i] = content;
                        host.SendAll(Transmission.SerializeObject(new UpdateTaskView_Packet(content)));
                    }
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Broadcasts a removal for a task or a content. The object itself is packed, and clients
        /// identify the node from it.
        /// </summary>
        private static void RemoveNode(object obj)
        {
            try
            {
                host.SendAll(Transmission.SerializeObject(new RemoveNode_Packet(obj)));
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
        }

        /// <summary>
        /// Handles a TaskTimer tick for one task. It adds up CurrentSize over the task's direct
        /// child contents and rebroadcasts each of them. Speed is the sum of CurrentSize divided by
        /// TotalTime for each content not yet fully sent. For example, 500 over 10 plus 300 over 10
        /// gives speed 80, and a task CurrentSize of 800 gives an UploadTime of 10.
        /// </summary>
        private static void UploadTaskStatistics(Guid id)
        {
            try
            {
                if (TaskList == null)
                    return;
                int index = TaskList.FindIndex(delegate(UploadTask t) { return t.ID.Equals(id); });
                double speed = 0;
                if (index >= 0)
                {
                    UploadTask task = TaskList[index];
                    task.CurrentSize = 0;
                    for (int i = 0; i < ContentList.Count; i++)
                    {
                        Content content = ContentList[i];
                        if (content.ParentID.Equals(task.ID))
                        {
                            task.CurrentSize += content.CurrentSize;
                            UpdateContent(content);
                            if (content.TotalSize > content.CurrentSize)
                            {
                                double temp = (double)content.CurrentSize / content.TotalTime;
                                speed += temp;
                            }
                        }
                    }

                    task.UploadTime = (long)(task.CurrentSize / speed);
                    TaskList[index] = task;
                    UpdateTask(task);
                }
            }
            catch (Exception e)
            {
                Log.AddMessage(e.Message);
            }
            
        }
    }
}
