using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using MyPacket;
using UploadHost;

namespace MyFTP
{
    class FTP
    {
        #region 控制項
        #region 連線設定
        public string ftpServerIP = "";
        public string ftpUserID = "";
        public string ftpPassword = "";
        public string ftpDir = "";
        /// <summary>
        /// The port appears in request URLs only when it differs from 21.
        /// </summary>
        public int ftpPort = 21;
        /// <summary>
        /// Any nonzero value selects passive mode; zero selects active mode.
        /// </summary>
        public int ftpPassive = 1;
        #endregion

        #region 計時
        //委派方法抽象
        public delegate void UpdateContentValueCallBack(long value, long time);

        /// <summary>
        /// Upload adds to this and nothing resets it after construction, so it accumulates across
        /// several Upload calls on one instance.
        /// </summary>
        private long totalWriteLen;
        /// <summary>
        /// Incremented once per timer tick, so it counts roughly the seconds spent uploading.
        /// </summary>
        private long totalWriteTime;
        /// <summary>
        /// Key used to find this transfer's entry in Program.ContentList. The constructor without
        /// an id leaves it at its default.
        /// </summary>
        private Guid contentID;
        /// <summary>
        /// 1000 ms interval. Elapsed is raised on a thread-pool thread, separate from the thread
        /// running Upload.
        /// </summary>
        public System.Timers.Timer timer;
        #endregion

        #endregion

        #region 初始化
        //初始化
        public FTP(string ip, string user, string pwd, string dir, int port, int passive)
        {
            ftpServerIP = ip;
            ftpUserID = user; 
            ftpPassword = pwd;
            // An empty directory becomes "/" so that every URL has a root path.
            ftpDir = string.IsNullOrEmpty(dir) ? "/" : dir;
            ftpPort = port;
            ftpPassive = passive;

            //設定計時
            timer = new System.Timers.Timer(1000);
            // Created disabled; Upload starts it and stops it.
            timer.Enabled = false;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        //初始化
        public FTP(Guid id, string ip, string user, string pwd, string dir, int port, int passive)
        {
            contentID = id;
            ftpServerIP = ip;
            ftpUserID = user; 
            ftpPassword = pwd;
            ftpDir = string.IsNullOrEmpty(dir) ? "/" : dir;
            ftpPort = port;
            ftpPassive = passive;

            totalWriteLen = 0;
            totalWriteTime = 0;
            //設定計時
            timer = new System.Timers.Timer(1000);
            timer.Enabled = false;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        #endregion

        #region 下載特定目錄內檔案資訊
        //獲取FILE LIST
        public string[] GetFileList()
        {
            // Stays null when the listing is empty, so callers get null rather than an empty
            // array.
            string[] downloadFiles = null;
            StringBuilder result = new StringBuilder();
            FtpWebRequest ftpWebRequest;
            string strPort;
            WebResponse response = null;
            
            try
            {
                if (ftpPort == 21)
                {
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + ftpDir));
                }
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                if (ftpPassive != 0)
                    ftpWebRequest.UsePassive = true;
                else
                    ftpWebRequest.UsePassive = false;


                response = ftpWebRequest.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());

                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // Removes the trailing "\n" so Split leaves no empty last entry: lines "a" and "b"
                // build "a\nb\n", then "a\nb", then ["a", "b"].
                if (result.Length > 0)
                {
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                    downloadFiles = result.ToString().Split('\n');
                }

                reader.Close();
                response.Close();

                return downloadFiles;
            }
            catch (Exception ex)
            {
                // The reader is not closed on this path; only the response is.
                if (response != null)
                    response.Close();
                throw ex;
            }
        }

  
        #endregion

        #region 下載作業
        //下載作業
        public bool Download(string strFilePath, string strFileName)
        {
            FtpWebRequest fileRequest;
            FileStream outputStream = null;
            FtpWebResponse fileResponse = null;
            string strPort;

            // The local target folder is created if it does not exist.
            if (!Directory.Exists(strFilePath))
            {
                Directory.CreateDirectory(strFilePath);
            }

            try
            {
                // The local file is created or truncated before the server is contacted. The catch
                // only closes it, so a failed download leaves whatever was written up to that
                // point.
                if (strFilePath.EndsWith("\\"))
                    outputStream = new FileStream(strFilePath + strFileName, FileMode.Create);
                else
                    outputStream = new FileStream(strFilePath + "\\" + strFileName, FileMode.Create);

                // Rewrites the field itself, so backslashes in ftpDir stay converted to slashes
                // for every later call on this instance.
                ftpDir = ftpDir.Replace("\\", "/");
                if (ftpPort == 21)
                {
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + ftpDir + "/" + strFileName));
                }
                fileRequest.UseBinary = true;
                fileRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                fileRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                if (ftpPassive != 0)
                    fileRequest.UsePassive = true;
                else
                    fileRequest.UsePassive = false;

                fileResponse = (FtpWebResponse)fileRequest.GetResponse();
                Stream fileStream = fileResponse.GetResponseStream();

                // Copies the response in 2048-byte blocks until Read returns 0.
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                readCount = fileStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {

                    outputStream.Write(buffer, 0, readCount);

                    readCount = fileStream.Read(buffer, 0, bufferSize);
                }

                Console.WriteLine(fileResponse.StatusDescription);

                fileStream.Close();
                outputStream.Close();
                fileResponse.Close();

                // Makes a second request for the timestamp and discards the result. If that
                // request throws, Download throws as well, even though the file is already saved.
                GetLastModified(strFileName);

                return true;
            }
            catch (Exception ex)
            {
                if (outputStream != null)
                    outputStream.Close();
                if (fileResponse != null)
                    fileResponse.Close();
                throw ex;
            }
        }

        #endregion

        #region 目錄狀態
        //檢查目錄－目錄是否存在
        public bool CheckPath(string strPath)
        {
            FtpWebRequest fileRequest;

            try
            {
                string strPort;
                if (ftpPort == 21)
                {
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPath));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + strPath));
                }
                fileRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                //Linux FTP使用
                fileRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                fileRequest.UseBinary = true;
                if (ftpPassive != 0)
                    fileRequest.UsePassive = true;
                else
                    fileRequest.UsePassive = false;
                //Response
                FtpWebResponse fileResponse = (FtpWebResponse)fileRequest.GetResponse();
                fileResponse.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 創立目錄
        //創立目錄
        public bool CreateDir(string strDir)
        {
            FtpWebRequest fileRequest;
            string Dir = strDir;
            int ipos;
            // Creates parents first by recursing on everything before the last "/". For "/a/b/c",
            // "/a/b" recurses to "/a", whose only "/" is at index 0, so the recursion stops there.
            // The folders are then checked and created from "/a" down to "/a/b/c". The parents'
            // results are ignored, but their exceptions propagate.
            ipos = Dir.LastIndexOf("/");
            if (ipos > 0)
            {
                Dir = Dir.Substring(0, ipos);
                this.CreateDir(Dir);
            }
            try
            {
                // A folder that already exists returns true without sending MKD.
                if (this.CheckPath(strDir) == true)
                    return true;
              
                string strPort;
                if (ftpPort == 21)
                {
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strDir));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    fileRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + strDir));
                }
                fileRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                fileRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                fileRequest.UseBinary = true;
                if (ftpPassive != 0)
                    fileRequest.UsePassive = true;
                else
                    fileRequest.UsePassive = false;

                FtpWebResponse fileResponse = (FtpWebResponse)fileRequest.GetResponse();
                fileResponse.Close();

                return true;
            }
            catch (Exception ex)
            {
                // 同時上傳的另一個工作可能已建立此目錄
                if (this.CheckPath(strDir))
                    return true;
                // Reached only when the folder still does not exist after the failed MKD.
                throw ex;
            }
        }
        #endregion

        #region 上傳作業
        //上傳作業
        public bool Upload(string dir, string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            FtpWebRequest request;
            Stream streamWriter = null;

            // Path.Combine uses '\' on Windows, so the result is converted to '/': ftpDir "/up"
            // with dir "x" gives "/up\x" and then "/up/x". A rooted dir (one starting with a
            // slash) makes Path.Combine return dir alone, which ignores ftpDir.
            dir = Path.Combine(ftpDir, dir).Replace("\\", "/");
            this.CreateDir(dir);
            // Opened before the try, after CreateDir, so a folder-creation failure throws before
            // the local file is opened.
            FileStream fs = fileInfo.OpenRead();

            try
            {
                // Ticks begin before the connection opens, so connection time counts toward
                // totalWriteTime.
                timer.Start();

                string strPort;
                if (ftpPort == 21)
                {
                    request = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + dir + "/" + fileInfo.Name));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    request = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + dir + "/" + fileInfo.Name));
                }
                request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                // Closes the control connection after this request rather than keeping it for
                // reuse.
                request.KeepAlive = false;
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.UseBinary = true;
                // Tells the server the exact size to expect, taken from the local file.
                request.ContentLength = fileInfo.Length;

                if (ftpPassive != 0)
                    request.UsePassive = true;
                else
                    request.UsePassive = false;

                int bufferSize = 2048;
                byte[] bytes = new byte[bufferSize];
                int readCount;
                streamWriter = request.GetRequestStream();

                readCount = fs.Read(bytes, 0, bufferSize);
                
                while (readCount != 0)
                {
                    streamWriter.Write(bytes, 0, readCount);
                    // Written here by the uploading thread while timer_Elapsed reads it on a timer
                    // thread.
                    totalWriteLen += readCount;
                    readCount = fs.Read(bytes, 0, bufferSize);
                }
                streamWriter.Close();
                fs.Close();
                timer.Stop();

                // Final report made after the timer stops, so the stored size includes the last
                // block even if no tick came after it.
                UpdateContentValueCallBack call = new UpdateContentValueCallBack(UpdateContentValue);
                call(totalWriteLen, this.totalWriteTime);
                
                return true;
            }
            catch (Exception e)
            {
                // Stops the clock and releases both streams before rethrowing, so no further ticks
                // update the entry.
                timer.Stop();
                fs.Close();
                if (streamWriter != null)
                    streamWriter.Close();
                throw e;
            }
        }
        #endregion

        #region 檔案大小

        //Time 事件
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // One increment per 1000 ms tick.
                totalWriteTime++;

                UpdateContentValueCallBack call = new UpdateContentValueCallBack(UpdateContentValue);
                call(totalWriteLen, totalWriteTime);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }
        //更新檔案大小
        private void UpdateContentValue(long length, long time)
        {
            try
            {
                // Searches for the entry on every update. If no entry matches contentID, the
                // update is dropped quietly.
                int idx = Program.ContentList.FindIndex(c => c.ID.Equals(contentID));
                if (idx < 0)
                {
                    return;
                }

                // The fields are set on the local value and then stored back at idx.
                Content content = Program.ContentList[idx];
                content.CurrentSize = length;
                content.TotalTime = time;

                // EM_FINISH is set only when the bytes sent exactly equal the recorded total size.
                if (content.TotalSize == content.CurrentSize)
                {
                    content.Status = ProgressStatus.EM_FINISH;
                }
                // This runs from both the timer thread and the uploading thread.
                Program.ContentList[idx] = content;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }
        #endregion

        #region 刪除作業
        //刪除作業
        public bool Remove(string strFileName)
        {
            // Deletes ftpDir + "/" + strFileName. Any FTP error, such as a missing file, is
            // rethrown.
            try
            {
                FtpWebRequest reqFTP;
                string strPort;
                if (ftpPort == 21)
                {
                    reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + ftpDir + "/" + strFileName));
                }
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                if (ftpPassive != 0)
                    reqFTP.UsePassive = true;
                else
                    reqFTP.UsePassive = false;

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                Console.WriteLine(response.StatusDescription);

                response.Close();

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        #region 取得檔案最後修改時間
        /// <summary>
        /// Sends MDTM for a file under ftpDir and packs the time into a yyyyMMddHHmmss number, so a
        /// time of 13:45:07 makes the value end in 134507. Errors are rethrown.
        /// </summary>
        public long GetLastModified(string strFileName)
        {
            FtpWebRequest ftpWebRequest;
            string strPort;
            long lastModified = 0;

            try
            {
                if (ftpPort == 21)
                {
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + ftpDir + "/" + strFileName));
                }
                else
                {
                    strPort = ":" + ftpPort.ToString();
                    ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + ftpServerIP + strPort + ftpDir + "/" + strFileName));
                }
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftpWebRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                if (ftpPassive != 0)
                    ftpWebRequest.UsePassive = true;
                else
                    ftpWebRequest.UsePassive = false;


                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();

                lastModified = Convert.ToInt64(response.LastModified.ToString("yyyyMMddHHmmss"));

                responseStream.Close();
                response.Close();

                return lastModified;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
