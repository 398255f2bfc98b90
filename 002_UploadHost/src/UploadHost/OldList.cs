/*
 * Keeps a queue of file and folder paths to remove once they are a week old. The queue is a
 * tab-separated text file, WillDelete.txt, in the working directory. AddFiles appends a dated
 * line, and errors only go to Log. DeleteFiles reads the whole queue and deletes the entries that
 * are old enough. It copies the other entries, and any that fail, into WillDelete.tmp, then swaps
 * that file in as the new queue. The file also declares a statistics delegate keyed by Guid and
 * two plain data structs for FTP settings and upload threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace UploadHost
{
    public class OldList
    {
        public static void AddFiles(string path)
        {
            try
            {
                // Append mode creates the file if it is missing. Each call adds one line in the
                // form date, tab, path, newline.
                using (FileStream fs = new FileStream("WillDelete.txt", System.IO.FileMode.Append, System.IO.FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(string.Format("{0}\t{1}{2}",
                            DateTime.Now.ToString("yyyy-MM-dd"),
                            path,
                            Environment.NewLine));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.AddMessage(ex.Message);
            }
        }

        public static void DeleteFiles()
        {
            if (!File.Exists("WillDelete.txt"))
            {
                return;
            }
            using (FileStream fsRead = new FileStream("WillDelete.txt", FileMode.Open, FileAccess.Read))
            {
                using (FileStream fsWrite = new FileStream("WillDelete.tmp", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fsWrite))
                    {
                        using (StreamReader sr = new StreamReader(fsRead))
                        {
                            string strAll = sr.ReadToEnd();
                            DateTime dtNow = DateTime.Now;
                            // RemoveEmptyEntries drops blank lines. A line with no tab makes s[1]
                            // throw, and the catch below keeps that line.
                            foreach (string str in strAll.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                try
                                {
                                    string[] s = str.Split('\t');
                                    string strDate = s[0];
                                    string strFolder = s[1];


                                    // An entry is due when seven or more days have passed since
                                    // its date. A date that fails to parse throws and is kept by
                                    // the catch.
                                    if ((dtNow - DateTime.ParseExact(strDate, "yyyy-MM-d", CultureInfo.InvariantCulture, DateTimeStyles.None)).TotalDays >= 7)
                                    {
                                        if (File.Exists(strFolder))
                                        {
                                            File.Delete(strFolder);
                                        }
                                        else if (Directory.Exists(strFolder))
                                        {
                                            // The recursive flag removes the folder along with all
                                            // of its contents.
                                            Directory.Delete(strFolder, true);
                                        }
                                    }
                                    else
                                    {
                                        // Entries younger than seven days are copied unchanged to
                                        // the temporary file.
                                        if (!string.IsNullOrEmpty(str))
                                        {
                                            sw.Write(str + System.Environment.NewLine);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Log.AddMessage(ex.Message);
                                    sw.Write(str + System.Environment.NewLine);    //删除失败的留待下次再删
                                }
                            }
                        }
                    }
                }
            }
            // Runs only after all streams are closed, so the old queue is replaced by the
            // rewritten one. If an exception escapes the using blocks, WillDelete.txt stays in
            // place.
            File.Delete("WillDelete.txt");
            File.Move("WillDelete.tmp", "WillDelete.txt");
        }
    }



    #region delegate

    public delegate void UploadStatisticsEventHandler(Guid id);

    #endregion

    #region structure

    /// <summary>
    /// Carries FTP connection settings: passive mode, encryption, port, server name, IP,
    /// credentials and a directory.
    /// </summary>
    public struct StructFTPInfo
    {
        public bool IsPassive;
        public bool IsEncrypt;
        public int Port;
        public string FTPName;
        public string IP;
        public string User;
        public string PWD;
        public string Dir;
    }

    /// <summary>
    /// Pairs an upload Guid with the threads working on it.
    /// </summary>
    public struct StructUpload
    {
        public Guid ID;
        public List<System.Threading.Thread> ThreadList;
    }

    #endregion
}
